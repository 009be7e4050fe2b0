/*
 * Binds the sound and music sliders to GameController's volume settings. Each change is snapped to
 * steps of 0.1, written back to the slider, shown after the label text as a percentage or "off",
 * and saved. Listeners are added on enable and removed on disable, and Start loads the saved
 * volumes through the same handlers. The okay button only hides the panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class SettingsController : MonoBehaviour
{
    public TextMeshProUGUI   soundLabel;
    public TextMeshProUGUI   musicLabel;
    public Slider            soundSlider;
    public Slider            musicSlider;
    public Button            okayButton;

    string   baseSoundLabelText;
    string   baseMusicLabelText;

    void Awake()
    {
        Debug.Log(string.Format("frm={0} SettingsController.awake", Time.frameCount));
        // Captured once so that each update appends the value to the original label instead of to
        // the previous one.
        baseSoundLabelText = soundLabel.text;
        baseMusicLabelText = musicLabel.text;
    }

    void OnEnable()
    {
        Debug.Log(string.Format("frm={0} SettingsController.OnEnable", Time.frameCount));
        soundSlider.onValueChanged.AddListener(SoundVolumeChanged);
        musicSlider.onValueChanged.AddListener(MusicVolumeChanged);
        okayButton.onClick.AddListener(OkayButtonClicked);
    } 

    void OnDisable()
    {
        soundSlider.onValueChanged.RemoveListener(SoundVolumeChanged);
        musicSlider.onValueChanged.RemoveListener(MusicVolumeChanged);
        okayButton.onClick.RemoveListener(OkayButtonClicked);
    } 

    void Start()
    {
        SoundVolumeChanged(GameController.instance.GetMasterVolumeFromPrefs());
        MusicVolumeChanged(GameController.instance.GetMusicVolumeFromPrefs());
    }

    void SoundVolumeChanged(float newLevel)
    {
        newLevel = Mathf.Round(newLevel * 10f) / 10f;
        // SetValueWithoutNotify shows the rounded value without firing onValueChanged again, so
        // the handler does not re-enter itself. For example, 0.46 rounds to 0.5 and displays as
        // 50.
        soundSlider.SetValueWithoutNotify(newLevel);
        var volumePercent = newLevel == 0f ? "off" : string.Format("{0:0}", (newLevel * 100f));
        soundLabel.text = baseSoundLabelText + " " + volumePercent;
        GameController.instance.SetAndSaveMasterVolumeToPrefs(newLevel);
    }

    void MusicVolumeChanged(float newLevel)
    {
        newLevel = Mathf.Round(newLevel * 10f) / 10f;
        musicSlider.SetValueWithoutNotify(newLevel);
        var volumePercent = newLevel == 0f ? "off" : string.Format("{0:0}", (newLevel * 100f));
        musicLabel.text = baseMusicLabelText + " " + volumePercent;
        GameController.instance.SetAndSaveMusicVolumeToPrefs(newLevel);
    }

    void OkayButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
