/*
 * Character picker. Awake fills the dropdown with each folder under CharaData/ that holds a
 * data.json, and Start loads suzuranV2. Choosing a non-placeholder entry passes its folder name to
 * MainSystem.Run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class MGUI : MonoBehaviour {
    [SerializeField]
    private MainSystem mainSystem;
    [SerializeField]
    private Dropdown selector;

    public string nowPath;
    List<string> clibs = new List<string>();//chara_libs

    void Awake() {
        SetDropDown();
    }

    void Start() {
        mainSystem.Run( "suzuranV2" );
    }

    private void SetDropDown() {
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        // Entry 0 is the placeholder; clibs and options share indices.
        clibs.Add( "choose a character" );
        options.Add( new Dropdown.OptionData( "choose a character" ) );
        // Searches all depths, relative to the working directory.
        foreach( var dir in Directory.GetDirectories( "CharaData/", "*", SearchOption.AllDirectories ) ) {
            if( File.Exists( dir + "/data.json" ) ) {
                // Substring(10) drops the "CharaData/" prefix, so CharaData/Foo becomes Foo.
                clibs.Add( dir.Substring( 10 ) );
                options.Add( new Dropdown.OptionData( dir.Substring( 10 ) ) );
            }
        }
        selector.options = options;
        nowPath = string.Empty + clibs[ 0 ];
    }


    public void OnValueChanged( int result ) {
        // Index 0 is the placeholder and loads nothing.
        if( result == 0 ) {
            return;
        }
        nowPath = string.Empty + clibs[ result ];
        mainSystem.Run( nowPath );
    }
}
