/*
 * Drives one save-slot button on a menu. On each enable it loads the slot's save through the game
 * manager's progress data system and shows story and relic percentages, total deaths, playtime and
 * one level thumbnail. On disable it hides every thumbnail, so the next enable starts with none
 * showing. A click records the slot id in PlayerPrefs and, unless isSaving is set, loads that slot
 * and refreshes the menu music.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;

public class ProgressSlot : MonoBehaviour
{
    [Header("Progress Slot Properties")]
    public SaveData saveData;

    public int id;
    public bool isSaving;

    UnityEngine.UI.Button button;

    [SerializeField]
    private GameObject deleteButton;

    [Header("Progress Slot Text")]
    [SerializeField]
    private TextMeshProUGUI newGameText;

    [SerializeField]
    private TextMeshProUGUI storyPercentText;

    [SerializeField]
    private TextMeshProUGUI relicPercentText;

    [SerializeField]
    private TextMeshProUGUI totalTimeText;

    [SerializeField]
    private TextMeshProUGUI totalDeathText;

    [Header("Progress Slot Thumbnails")]
    [SerializeField]
    private LevelNameListSO levelNameListSO;

    [SerializeField] 
    private GameObject[] levelThumbnails;

    [SerializeField]
    private GameObject storyThumbnail;

    [SerializeField]
    private GameObject relicFrame;

    private float storyPercent;
    private float relicPercent;


    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<UnityEngine.UI.Button>();
        button.onClick.AddListener(() =>
        {
            AccessSlot();
        });
    }

    void OnEnable()
    {
        // OnEnable reloads every time the object is turned on, so the slot shows saves made while
        // it was hidden; a null result marks an empty slot.
        saveData = GameManager.instance.progressDataSystem.LoadData(id);
        UpdateProperties();       
    }

    public void UpdateProperties() 
    {
        if (newGameText != null)
        {
            newGameText.gameObject.SetActive(saveData == null);
        }

        // These toggles must read saveData before the null check below swaps in a new SaveData,
        // otherwise an empty slot would look like a saved one and its figures would come from
        // default values.
        deleteButton.gameObject.SetActive(saveData != null);
        
        if (saveData == null)
        {
            saveData = new SaveData();
        }

        if (storyPercentText != null)
        {
            storyPercent = GameManager.instance.progressDataSystem.GetStoryPercentage(saveData.progressCheckpointCount);
            storyPercentText.text = storyPercent.ToString("F0") + "%";
        }

        if (relicPercentText != null)
        {
            relicPercent = GameManager.instance.progressDataSystem.GetRelicPercentage(saveData.relics.Count);
            relicPercentText.text = relicPercent.ToString("F0") + "%";
        }

        if (totalDeathText != null)
        {
            totalDeathText.text = GameManager.instance.progressDataSystem.GetTotalDeathsGame(saveData).ToString();
        }

        if (totalTimeText != null)
        {
            System.TimeSpan currTimeSpan = System.TimeSpan.FromSeconds(GameManager.instance.progressDataSystem.GetTotalTimeGame(saveData));
            totalTimeText.text = TrimMilliseconds(currTimeSpan).ToString();
        }

        #region Turn On Thumbnails

        // Thumbnail choice: index 0 when the level is not found (negative index), 1 up to the
        // first grouping boundary, and i + 2 for each boundary the level lies beyond, stopping at
        // the first one it does not exceed. E.g. groupings 3, 7 and level index 5: 5 > 3 gives 2,
        // 5 > 7 fails, so index 2.
        int levelIndex = levelNameListSO.GetLevelIndex(saveData.progressLevel);

        int thumbnailIndex = 0;

        // none
        if (levelIndex >= 0)
        {
            // Prelude
            thumbnailIndex = 1;

            // set index based on progress level
            for (int i = 0; i < levelNameListSO.levelGrouping.Count; i++)
            {
                if (levelIndex > levelNameListSO.levelGrouping[i])
                {
                    thumbnailIndex = i + 2;
                }
                else
                {
                    break;
                }
            }
        }

        // An index past the array leaves every thumbnail hidden instead of throwing.
        if (levelThumbnails.Length > thumbnailIndex)
        {
            levelThumbnails[thumbnailIndex].SetActive(true);
        }

        if (storyThumbnail != null)
        {
            // Compared for exact equality, so only a percentage of exactly 100 shows the
            // completion art.
            storyThumbnail.SetActive(storyPercent == 100);
        }

        if (relicFrame != null)
        {
            relicFrame.SetActive(relicPercent == 100);
        }

        #endregion
    }

    void OnDisable()
    {
        #region Turn Off Thumbnail

        for (int i = 0; i < levelThumbnails.Length; i++)
        {
            if (levelThumbnails[i].activeSelf)
            {
                levelThumbnails[i].SetActive(false);
            }
        }

        #endregion
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void AccessSlot() 
    {
        // The id is written before the saving check, so both modes record this slot as the last
        // one used.
        PlayerPrefs.SetInt("LastSaveSlot", id);
        print("LastSaveSlot " + PlayerPrefs.GetInt("LastSaveSlot"));
        if(isSaving) {}
        else
        {
            GameManager.instance.progressDataSystem.LoadDataSlot(id, saveData);
            GameManager.instance.mainMenuBGMHandler.UpdateBGM(true);
        }
    }

    private System.TimeSpan TrimMilliseconds(System.TimeSpan timeSpan)
    {
        // Rebuilds the span from whole days, hours, minutes and seconds, dropping the fraction so
        // ToString prints none; e.g. 3725.6 s shows as 01:02:05.
        return new System.TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }
}
