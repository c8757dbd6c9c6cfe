/*
 * Plain data structs: RezSE pairs a tag with a file name, and RezPhase holds two sequence numbers,
 * three strings and an autoPhase flag.
 */
using UnityEngine;
using ALSALIA;

#pragma warning disable 0649 // SerializeField付きメンバへの警告が出るので止める

public struct RezSE{
	public string tag;
	public string file;
}
public struct RezPhase{
	public int firstSeq;
	public int secondSeq;
	public string firstStr;
	public string secondStr;
	public string changeStr;
	public bool autoPhase;
}
#pragma warning restore 0649
