using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class GameSparksManager : MonoBehaviour
{

    //Private static instance var to reference the GameSparksManager component
    static GameSparksManager instance = null;

    //Public flag to check whether the user has been authenticated
    public static bool authenticated = false;

    // Use this for initialization
    void Awake()
    {

        //Check if instance already exists
        if (instance == null)
        {

            //If not, set instance to this
            instance = this;

            // Keeping this object across scene loads lets the static authenticated flag and this
            // component outlive the scene that created them.
            DontDestroyOnLoad(gameObject);
        }

        //If instance already exists and it's not this:
        else
        {

            //Destroy this, this enforces our singleton
            Destroy(gameObject);
        }
    }

    public void AuthenticateDevice()
    {
        new DeviceAuthenticationRequest()
            .SetDisplayName("Jordan")
            .Send((response) =>
            {
                if (!response.HasErrors)
                {
                    // NewPlayer is cast straight to bool, so a null value here would throw inside
                    // the callback.
                    if ((bool)response.NewPlayer)
                    {
                        // Only a first-time device login grants the three starting tokens;
                        // returning players skip this and keep their balance.
                        new LogEventRequest().SetEventKey("AddToken").SetEventAttribute("AMOUNT", 3)
                            .Send((response_new) =>
                            {
                                if (!response_new.HasErrors)
                                {
                                    // The token display is refreshed only after the grant
                                    // succeeds, and it needs an object named MainCamera holding an
                                    // AppManager.
                                    GameObject.Find("MainCamera").GetComponent<AppManager>().GetTokenAmount();
                                }
                            });
                    }
                    // This is set once the login succeeds, without waiting for the token grant to
                    // finish.
                    authenticated = true;
                    GameObject.Find("UserID").GetComponent<UserIDShow>().UpdateUserID(response.UserId);
                }
                else
                {
                    Debug.Log("Error Authenticating Device...");
                }
            });
    }
}
