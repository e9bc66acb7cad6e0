/*
 * Fills the overworld record panel with relics found, best time and deaths for one area or for the
 * group in areaNames, plus the total time for a location. The level select script on the same
 * object turns an area name into an index, and that index picks the area's relic maximum from
 * maxRelicPerArea, so the array must follow the scene index order. Saved figures come from the
 * progress data system, and each enable shows a default area and location.
 */
using System;
using TMPro;
using UnityEngine;

public class OverworldAreaRecordHandler : MonoBehaviour
{
    [SerializeField] private ProgressDataSystem progressDataSystem;
    [SerializeField] private OverworldLevelSelectScript overworldLevelSelectScript;

    [SerializeField] private TextMeshProUGUI death_textbox;
    [SerializeField] private TextMeshProUGUI relic_textbox;
    [SerializeField] private TextMeshProUGUI areaTime_textbox;
    [SerializeField] private TextMeshProUGUI locationTime_textbox;

    [Serializable]
    private struct RelicPerArea
    {
        public string name;
        public int maxRelic;
    }
    
    [SerializeField]private RelicPerArea[] maxRelicPerArea;
    
    [SerializeField] private AreaRecordManager areaRecordManager;
    
    [SerializeField] private string[] areaNames;
    [SerializeField] private string[] locationNames;

    [SerializeField] private AreaRecord[] areaRecords;
    
    private void Awake()
    {
        progressDataSystem = GameManager.instance.progressDataSystem;
        overworldLevelSelectScript = GetComponent<OverworldLevelSelectScript>();
    }
    
    private void OnEnable()
    {
        SetAreaRecordArea("Intro Pandora");
        SetAreaRecordLocation("Pandora");
    }

    /// <summary>
    /// Sums the relic maxima of several areas, e.g. maxima of 3 and 5 give 8.
    /// </summary>
    private int MultipleMaxAreaRelics(string[] areaName)
    {
        int n = 0;
        foreach (string elem in areaName)
        {
            int i = overworldLevelSelectScript.GetSceneIndex(elem);
            n += maxRelicPerArea[i].maxRelic;
        }

        return n;
    }
    
    private float MultipleBestTimeArea(string[] areaName)
    {
        float n = 0;
        foreach (string area in areaName)
        {
            n += progressDataSystem.GetBestTimeArea(area);
        }

        return n;
    }

    public void SetAreaRecordArea(string areaName)
    {
        overworldLevelSelectScript.SceneIndexFromName(areaName);
        int i = overworldLevelSelectScript.GetSceneIndex(areaName);

        // An area whose maximum is 0 shows a dash instead of a count.
        if (maxRelicPerArea[i].maxRelic > 0)
        {
            int n = progressDataSystem.GetAreaRelics(areaName);
            
            // The found count is capped at the maximum, e.g. 7 found out of 5 shows "5 / 5".
            if (n > maxRelicPerArea[i].maxRelic)
            {
                n = maxRelicPerArea[i].maxRelic;
            }

            relic_textbox.text = n.ToString() + " / " + maxRelicPerArea[i].maxRelic.ToString();
        }
        else
        {
            relic_textbox.text = "-";
        }

        // The best time is stored in seconds. Milliseconds are dropped before the comparison, so a
        // time under one second shows a dash. For example, 125.7 s shows 00:02:05.
        TimeSpan t = TimeSpan.FromSeconds(progressDataSystem.GetBestTimeArea(areaName));

        if (TrimMilliseconds(t) == new TimeSpan(0))
        {
            areaTime_textbox.text = "-";
        }
        else
        {
            areaTime_textbox.text = TrimMilliseconds(t).ToString();
        }
        
        death_textbox.text = progressDataSystem.GetTotalDeathsAreaToString(areaName);
    }
    
    /// <summary>
    /// Shows the same fields for all areas in areaNames together, using the progress system's
    /// multi-area totals. Unlike the single-area version, a zero best time shows as 00:00:00 rather
    /// than a dash.
    /// </summary>
    public void SetAreaRecordArea()
    {
        int i = MultipleMaxAreaRelics(areaNames);

        if (i > 0)
        {
            int n = progressDataSystem.GetAreaRelics(areaNames);
            
            if (n > i)
            {
                n = i;
            }

            relic_textbox.text = n.ToString() + " / " + i.ToString();
        }
        else
        {
            relic_textbox.text = "-";
        }

        TimeSpan t = TimeSpan.FromSeconds(progressDataSystem.GetBestTimeArea(areaNames));
        areaTime_textbox.text = TrimMilliseconds(t).ToString();
        
        death_textbox.text = progressDataSystem.GetTotalDeathsAreaToString(areaNames);
    }

    public void SetAreaRecordLocation(string locationName)
    {
        // Here to ensure that it works for Pandora pages as well
        GameManager.instance.location = locationName;
        
        // Whole seconds only, e.g. 3725.4 s displays 01:02:05.
        TimeSpan t = TimeSpan.FromSeconds(progressDataSystem.GetTotalTimeLocation(locationName));
        locationTime_textbox.text = TrimMilliseconds(t).ToString();
    }
    
    /// <summary>
    /// Rebuilds the span from days down to seconds and drops the fraction, e.g. 1.75 s becomes
    /// 00:00:01.
    /// </summary>
    private TimeSpan TrimMilliseconds(TimeSpan timeSpan)
    {
        return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }
}
