/*
 * Drives a graphics settings menu, with PlayerPrefs as the saved state. The resolution and
 * window-mode dropdowns only record a pending choice. Apply pushes the choices and toggles to the
 * screen, disables the pause menu controller and shows a countdown popup. Update runs the
 * countdown on unscaled time and calls Revert when it expires, which re-applies the saved values
 * and refreshes the controls; SaveGraphicsSetting writes the pending choices instead. Whenever the
 * popup is hidden, Update re-enables the pause menu controller and resets the timer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class GraphicsMenuHandler : MonoBehaviour
{
    [SerializeField] private PauseMenuController pauseMenuController;
    
    /// <summary>
    /// Cached from Screen.resolutions in Awake. selectedResolution indexes this array, not the
    /// dropdown, and -1 means nothing has been picked.
    /// </summary>
    [Header("Resolution Properties")] 
    [SerializeField] private Resolution[] resolutions;
    [SerializeField] private int resolutions_length;
    [SerializeField] private int selectedResolution;
    [SerializeField] private Vector2 currentResolution;

    [Header("Window Properties")] 
    [SerializeField] private TMP_Dropdown windowModeDropdown;
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private int selectedFullScreenMode;

    [Header("V-Sync Properties")]
    [SerializeField] private Toggle vsyncButton;
    
    [Header("Run in Background Properties")]
    [SerializeField] private Toggle runInBackgroundToggle;

    [Header("Save Changes Popup Properties")]
    [SerializeField] private GameObject popupPanel;
    [SerializeField] private TextMeshProUGUI popupPanelTextbox;
    [SerializeField] private TextMeshProUGUI debug1;
    [SerializeField] private TextMeshProUGUI debug2;
    [SerializeField] private TextMeshProUGUI debug3;
    /// <summary>
    /// Seconds left on the confirm popup; it only counts down while the popup is shown.
    /// </summary>
    [SerializeField] private float timer;
    [SerializeField] private float timerDuration = 10;

    private void Awake()
    {
        if (pauseMenuController == null)
        {
            pauseMenuController = GetComponent<PauseMenuController>();
        }
        
        // ---------- Resolution ---------- //
        
        selectedResolution = -1;
        // With -1 on both, SaveGraphicsSetting leaves their keys alone and Apply takes the size
        // from currentResolution.
        selectedFullScreenMode = -1;
        
        resolutions = Screen.resolutions;
        resolutions_length = resolutions.Length;

        UpdateResolutionOptions();

        // The options follow the FullScreenMode order (ExclusiveFullScreen, FullScreenWindow,
        // MaximizedWindow, Windowed), so a dropdown index is used directly as a mode value.
        List<TMP_Dropdown.OptionData> windowModeOptions = new List<TMP_Dropdown.OptionData>();

        windowModeOptions.Add(new TMP_Dropdown.OptionData("Fullscreen"));
        windowModeOptions.Add(new TMP_Dropdown.OptionData("Borderless Fullscreen"));
        windowModeOptions.Add(new TMP_Dropdown.OptionData(FullScreenMode.MaximizedWindow.ToString()));
        windowModeOptions.Add(new TMP_Dropdown.OptionData(FullScreenMode.Windowed.ToString()));
        
        windowModeDropdown.AddOptions(windowModeOptions);

        // The listeners only store the choice; nothing reaches the screen until Apply.
        resolutionDropdown.onValueChanged.AddListener((val) => SetResolution(val));
        windowModeDropdown.onValueChanged.AddListener((val) => SetWindowMode(val));

        timer = timerDuration;
    }

    /// <summary>
    /// In windowed or maximized-window mode, entries larger than the current screen resolution in
    /// either dimension are left out. For example, 3840x2160 is dropped at 2560x1440. This is why
    /// dropdown indexes can differ from indexes into resolutions.
    /// </summary>
    private void UpdateResolutionOptions()
    {
        resolutionDropdown.ClearOptions();
        List<TMP_Dropdown.OptionData> resolutionOptions = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < resolutions_length; i++)
        {
            if (Screen.fullScreenMode == FullScreenMode.Windowed
                || Screen.fullScreenMode == FullScreenMode.MaximizedWindow)
            {
                if (resolutions[i].width > Screen.currentResolution.width ||
                    resolutions[i].height > Screen.currentResolution.height)
                {
                    continue;
                }
            }
            resolutionOptions.Add(new TMP_Dropdown.OptionData(resolutions[i].ToString()));
        }
            
        resolutionDropdown.AddOptions(resolutionOptions);
    }
    
    private void Update()
    {
        if (popupPanel.activeSelf)
        {
            if (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
            }
            else
            {
                // When the countdown runs out with no save, the stored settings come back and the
                // popup closes.
                Revert();
                popupPanel.SetActive(false);                
            }
                
            // Shows the whole seconds left plus one, e.g. 9.3 s shows 10 and 0.2 s shows 1.
            popupPanelTextbox.text = (Mathf.FloorToInt(timer) + 1).ToString();
        }
        else
        {
            // While the popup is hidden, the pause menu controller is kept enabled and the timer
            // is reset each frame, ready for the next Apply.
            if (pauseMenuController == null)
            {
                pauseMenuController = GetComponent<PauseMenuController>();
            }
                
            pauseMenuController.enabled = true;
            timer = timerDuration;
        }
    }

    private void OnEnable()
    {
        UpdateVisuals();
    }

    /// <summary>
    /// Points the controls at the stored resolution, falling back to the screen's current one, and
    /// at the window mode actually in use.
    /// </summary>
    private void UpdateVisuals()
    {
		currentResolution = new Vector2(PlayerPrefs.GetInt("ResolutionWidth", Screen.currentResolution.width), PlayerPrefs.GetInt("ResolutionHeight", Screen.currentResolution.height));
        selectedFullScreenMode = (int) Screen.fullScreenMode;
        windowModeDropdown.value = selectedFullScreenMode;

      // Takes the first resolutions entry whose width and height match; later entries of the same
      // size are not considered. The dropdown value is looked up by label, because filtered
      // entries shift the dropdown indexes.
      for (int i = 0; i < resolutions_length; i++) {
          if (resolutions[i].width == currentResolution.x && resolutions[i].height == currentResolution.y) {
              resolutionDropdown.value = resolutionDropdown.options.FindIndex(o => o.text == resolutions[i].ToString());
              selectedResolution = i;
              break;
          }
      }

        if (vsyncButton != null)
        {
            vsyncButton.isOn = QualitySettings.vSyncCount > 0;
        }

        if (runInBackgroundToggle != null)
        {
            runInBackgroundToggle.isOn = Application.runInBackground;
        }
    }

    /// <summary>
    /// An expanded TMP_Dropdown adds its list as an extra child of itself plus a Blocker object.
    /// This removes a fourth child of each dropdown and a trailing Blocker under this object's
    /// parent, so nothing of an open dropdown is left behind when the menu is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (resolutionDropdown.transform.childCount > 3)
        {
            Destroy(resolutionDropdown.transform.GetChild(3).gameObject);
        }
        
        if (windowModeDropdown.transform.childCount > 3)
        {
            Destroy(windowModeDropdown.transform.GetChild(3).gameObject);
        }
        
        if (transform.parent.GetChild(transform.parent.childCount - 1).gameObject.name == "Blocker")
        {
            Destroy(transform.parent.GetChild(transform.parent.childCount -1).gameObject);
        }
    }

    /// <summary>
    /// Applies the saved settings straight to the screen. The defaults are mode 1
    /// (FullScreenWindow), the current screen resolution, V-Sync count 1 and run in background off.
    /// A stored size of 0 in either dimension skips the resolution change.
    /// </summary>
    public void LoadGraphicsSetting()
    {
	    selectedFullScreenMode = PlayerPrefs.GetInt("FullScreenMode", 1);
	    currentResolution = new Vector2(PlayerPrefs.GetInt("ResolutionWidth", Screen.currentResolution.width), PlayerPrefs.GetInt("ResolutionHeight", Screen.currentResolution.height));
        
		if (currentResolution.x != 0 && currentResolution.y != 0) {
			Screen.SetResolution((int) currentResolution.x, (int) currentResolution.y, (FullScreenMode) selectedFullScreenMode);
		}
                
		QualitySettings.vSyncCount = PlayerPrefs.GetInt("VSyncOn", 1);
        
        Application.runInBackground = PlayerPrefs.GetInt("RunInBackground", 0) == 1;
    }

    /// <summary>
    /// Re-enables the pause menu controller, then re-applies the saved settings before refreshing
    /// the controls, so the controls show what is now active.
    /// </summary>
    public void Revert()
    {
        if (pauseMenuController == null)
        {
            pauseMenuController = GetComponent<PauseMenuController>();
        }
        
        pauseMenuController.enabled = true;
        
        LoadGraphicsSetting();
        UpdateVisuals();
    }

    public void Apply()
    {
        // The controller stays disabled until Update, Revert or SaveGraphicsSetting turns it back
        // on.
        pauseMenuController.enabled = false;
        
        if ((int) Screen.fullScreenMode != selectedFullScreenMode)
        {
            UpdateResolutionOptions();
        }
        
        // Uses the picked resolutions entry, or currentResolution when selectedResolution is -1.
        Screen.SetResolution(
        selectedResolution >= 0 ? resolutions[selectedResolution].width : (int) currentResolution.x, 
        selectedResolution >= 0 ? resolutions[selectedResolution].height : (int) currentResolution.y,
        (FullScreenMode) selectedFullScreenMode);

        if (vsyncButton != null)
        {
            QualitySettings.vSyncCount = vsyncButton.isOn ? 1 : 0;
        }

        if (runInBackgroundToggle != null)
        {
            Application.runInBackground = runInBackgroundToggle.isOn;
        }

        // Showing the popup starts the countdown in Update.
        popupPanel.SetActive(true);
    }
    
    /// <summary>
    /// Only chosen values are written: a -1 selection or a missing toggle leaves its PlayerPrefs
    /// key as it was.
    /// </summary>
    public void SaveGraphicsSetting()
    {
        if (selectedResolution >= 0) {
            PlayerPrefs.SetInt("ResolutionWidth", resolutions[selectedResolution].width);
            PlayerPrefs.SetInt("ResolutionHeight", resolutions[selectedResolution].height);
        }
 
        if (selectedFullScreenMode >= 0) {
            PlayerPrefs.SetInt("FullScreenMode", selectedFullScreenMode);
        }

        if (vsyncButton != null)
        {
            PlayerPrefs.SetInt("VSyncOn", vsyncButton.isOn ? 1 : 0);
        }

        if (runInBackgroundToggle != null)
        {
            PlayerPrefs.SetInt("RunInBackground", runInBackgroundToggle.isOn ? 1 : 0);
        }
        
        if (pauseMenuController == null)
        {
            pauseMenuController = GetComponent<PauseMenuController>();
        }
        
        pauseMenuController.enabled = true;
    }

    public void SetResolution(int val)
    {
        // Dropdown entries may skip resolutions, so the picked entry is matched back to its index
        // in resolutions by its label.
        string label = resolutionDropdown.options[val].text;
        for (int i = 0; i < resolutions_length; i++)
        {
            if (resolutions[i].ToString() == label)
            {
                selectedResolution = i;
                return;
            }
        }
        // When no entry's label matches, the dropdown index itself is stored.
        selectedResolution = val;
    }

    /// <summary>
    /// The dropdown index is stored directly as a FullScreenMode value.
    /// </summary>
    public void SetWindowMode(int val)
    {
        selectedFullScreenMode = val;
    }
}
