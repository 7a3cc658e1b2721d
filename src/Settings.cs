/*
 * Stores the sound and notification preferences in PlayerPrefs under "Sound" and "Notif" as 1 or
 * 0. Each preference is shown as a sliding on/off switch. Awake writes 1 for a missing key,
 * otherwise loads the stored value, then hides the window and redraws both switches. Opening the
 * window or flipping a switch starts a three-second timer in Update that closes the window again.
 * Notification changes go to OneSignal's subscription, sound changes to the global AudioListener
 * volume.
 */
using UnityEngine;
using TMPro;

public class Settings : MonoBehaviour
{	

	public GameObject settingsWindow;

	public Color onColor;
	public Color offColor;

	public bool NotificationStatus = true;
    private bool SoundStatus = true;

    public RectTransform notificationSwitch;
    public RectTransform soundSwitch;

    /// <summary>
    /// Seconds since the window opened or was last touched; counted only while processTimer is set.
    /// </summary>
    float timer = 0;
    bool processTimer = false;

	void Awake(){

		// On first launch the field default of true stands, and InitButtonsAndColors applies the
		// volume.
		if (!PlayerPrefs.HasKey("Sound")){
            PlayerPrefs.SetInt("Sound", 1);
        } else {
            if (PlayerPrefs.GetInt("Sound") == 1){
            	SoundStatus = true;
                AudioListener.volume = 1.0f;
            } else {
            	SoundStatus = false;
                AudioListener.volume = 0f;
            }
        }

        if (!PlayerPrefs.HasKey("Notif")){
            PlayerPrefs.SetInt("Notif", 1);
        } else {
            if (PlayerPrefs.GetInt("Notif") == 1){
                NotificationStatus = true;
            } else {
            	NotificationStatus = false;
            }
        }
        
        settingsWindow.SetActive(false);

        InitButtonsAndColors();
	}

    void Update()
    {
        if (processTimer) {
            timer += Time.deltaTime;
            // Closes the window three seconds after the last interaction, e.g. about 180 frames at
            // 60 fps.
            if (timer >= 3) {
                settingsWindow.SetActive(false);
                processTimer = false;
                timer = 0;
            }
        }
    }

	void InitButtonsAndColors(){
		if (NotificationStatus == true){

			// An x of -27 is the On position and 27 the Off position; the toggle methods use the
			// same values. Child 0 must carry the label text.
			notificationSwitch.anchoredPosition = new Vector2(-27,0);
			notificationSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "On";
			notificationSwitch.GetComponent<UnityEngine.UI.Image>().color = onColor;
		} else {

			notificationSwitch.anchoredPosition = new Vector2(27,0);
			notificationSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Off";
			notificationSwitch.GetComponent<UnityEngine.UI.Image>().color = offColor;
		}

		if (SoundStatus == true){

			soundSwitch.anchoredPosition = new Vector2(-27,0);
			soundSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "On";
			soundSwitch.GetComponent<UnityEngine.UI.Image>().color = onColor;
			AudioListener.volume = 1f;

		} else {

			soundSwitch.anchoredPosition = new Vector2(27,0);
			soundSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Off";
			soundSwitch.GetComponent<UnityEngine.UI.Image>().color = offColor;
			AudioListener.volume = 0f;
		}
	}

	public void ToggleSettingsWindow() {
	    settingsWindow.SetActive(!settingsWindow.activeInHierarchy);

        // Checked after SetActive, so the timer runs only if the window really became visible; an
        // inactive parent keeps it false.
        if (settingsWindow.activeInHierarchy) {
            processTimer = true;
        } else {
            processTimer = false;
            timer = 0;
        }
	}

	public void ToggleNotification() {

        // Resets the countdown, so the window stays open three more seconds after each tap.
        processTimer = true;
        timer = 0;

        NotificationStatus = !NotificationStatus;

        if (NotificationStatus){
        	PlayerPrefs.SetInt("Notif", 1);
	        notificationSwitch.anchoredPosition = new Vector2(-27,0);
			notificationSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "On";
			notificationSwitch.GetComponent<UnityEngine.UI.Image>().color = onColor;
        	OneSignal.SetSubscription(true);
        } else {
        	PlayerPrefs.SetInt("Notif", 0);
	        notificationSwitch.anchoredPosition = new Vector2(27,0);
			notificationSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Off";
			notificationSwitch.GetComponent<UnityEngine.UI.Image>().color = offColor;
	        OneSignal.SetSubscription(false);
        }
        
    }

    /// <summary>
    /// Forces notifications on and saves that choice without touching the timer; repeating the call
    /// changes nothing further.
    /// </summary>
    public void SetNotificationOn() {
        NotificationStatus = true;
        PlayerPrefs.SetInt("Notif", 1);
	    notificationSwitch.anchoredPosition = new Vector2(-27,0);
		notificationSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "On";
		notificationSwitch.GetComponent<UnityEngine.UI.Image>().color = onColor;
        OneSignal.SetSubscription(true);
    }

    public void ToggleSound() {

    	processTimer = true;
    	timer = 0;

        SoundStatus = !SoundStatus;

        if (SoundStatus){
        	AudioListener.volume = 1f;
        	PlayerPrefs.SetInt("Sound", 1);

        	soundSwitch.anchoredPosition = new Vector2(-27,0);
			soundSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "On";
			soundSwitch.GetComponent<UnityEngine.UI.Image>().color = onColor;
		} else {
        	AudioListener.volume = 0f;
        	PlayerPrefs.SetInt("Sound", 0);

        	soundSwitch.anchoredPosition = new Vector2(27,0);
			soundSwitch.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Off";
			soundSwitch.GetComponent<UnityEngine.UI.Image>().color = offColor;
		}  
    }
}
