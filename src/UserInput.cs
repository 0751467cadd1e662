/*
 * Provides a single UserInput component reachable through Instance, creating one on a new
 * GameObject on first access if none exists. It also records which kind of input device is in use.
 */
using UnityEngine;

public class UserInput : MonoBehaviour
{
    public enum UserInputDevice
    {
        UNSET,
        EDITOR,
        DESKTOP,
        MOBILE,
        OTHER
    }
    
    private static UserInput _instance;
    
    public UserInput.UserInputDevice userInputDevice;

    public GameObject touchBasedInputManager;
    
    public GameObject desktopBasedInputManager;
    
    public static UserInput Instance
    {
        get
        {
            if (UserInput._instance == null)
            {
                UserInput._instance = new GameObject("UserInput").AddComponent<UserInput>();
            }
            return UserInput._instance;
        }
    }
    
    protected void Awake()
    {
        // An existing instance is kept, so only the first UserInput to wake becomes Instance.
        if (UserInput._instance == null)
        {
            UserInput._instance = this;
        }
        // A device left at UNSET in the inspector defaults to MOBILE.
        if (this.userInputDevice == UserInput.UserInputDevice.UNSET)
        {
            this.userInputDevice = UserInput.UserInputDevice.MOBILE;
        }
        this.SetupInputManagement();
    }
    
    private void SetupInputManagement()
    {
    }
}
