using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MGUI : MonoBehaviour {
    [SerializeField]
    private MainSystem mainSystem;
    [SerializeField]
    private Dropdown selector;

    public string nowPath;
    List<string> clibs = new List<string>();//chara_libs

    void Awake() {
        // The dropdown setup is empty, so selector stays unfilled.
        SetDropDown();
    }

    void Start() {
        // Starts with a fixed character name no matter the selector.
        mainSystem.Run( "suzuranV2" );
    }

    private void SetDropDown() {
    }


    public void OnValueChanged( int result ) {
    }
}
