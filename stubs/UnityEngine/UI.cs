// Stand-in for the Unity engine, which can't be had here.
// The UI components keep their values; what a user does to them comes from the host.
using System.Collections.Generic;

namespace UnityEngine.UI{
	public class Text : Behaviour{
		public string text = "";
		}

	public class InputField : Behaviour{
		public string text = "";
		}

	public class Slider : Behaviour{
		public float minValue, maxValue = 1.0f;
		public bool wholeNumbers;
		float v;
		public float value{
			get{return v;}
			set{v = Mathf.Clamp(wholeNumbers ? (float)System.Math.Round(value) : value,minValue,maxValue);}
			}
		}

	public class Dropdown : Behaviour{
		public class OptionData{
			public string text;
			public OptionData(string text){this.text = text;}
			}
		public List<OptionData> options = new List<OptionData>();
		public int value;
		}
	}

namespace UnityEngine.EventSystems{
	public class PointerEventData{
		public Vector2 position;
		}
	public interface IBeginDragHandler{void OnBeginDrag(PointerEventData eventData);}
	public interface IDragHandler{void OnDrag(PointerEventData eventData);}
	public interface IEndDragHandler{void OnEndDrag(PointerEventData eventData);}
	}
