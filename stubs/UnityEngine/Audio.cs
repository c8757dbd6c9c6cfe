// Stand-in for the Unity engine, which can't be had here.
using System;

namespace UnityEngine{
	public class AudioClip : Object{
		public float length{get;}
		/// <summary>
		/// Reads the length from a WAV file's header.
		/// </summary>
		internal AudioClip(byte[] wav){
			int rate = 0, block = 1;
			for(int i = 12;i+8 <= wav.Length;){
				string id = System.Text.Encoding.ASCII.GetString(wav,i,4);
				int size = BitConverter.ToInt32(wav,i+4);
				if(id == "fmt "){
					rate = BitConverter.ToInt32(wav,i+12);
					block = BitConverter.ToInt16(wav,i+20);
					}
				if(id == "data" && rate > 0){
					length = (float)size/block/rate;
					break;
					}
				i += 8+size+(size&1);
				}
			}
		}

	/// <summary>
	/// Plays nothing: a play prints a line naming the clip.
	/// </summary>
	public class AudioSource : Behaviour{
		public AudioClip clip{get;set;}
		public float volume{get;set;} = 1.0f;
		public float spatialBlend{get;set;}
		public bool loop{get;set;}
		public bool isPlaying{get;private set;}
		public void Play(){
			isPlaying = true;
			Debug.Log("play "+(clip == null ? "nothing" : clip.name));
			}
		public void Stop(){
			isPlaying = false;
			Debug.Log("stop "+(clip == null ? "nothing" : clip.name));
			}
		public void PlayOneShot(AudioClip clip){Debug.Log("play one shot "+clip.name);}
		}
	}
