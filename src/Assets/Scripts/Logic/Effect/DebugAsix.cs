/*
 * Keeps this object one unit to the left of a target transform and labels that point on screen
 * with its world position in yellow. When the target no longer exists, the object destroys itself.
 */
using UnityEngine;
namespace ComponentEngine
{
	public class DebugAsix : MonoBehaviour
	{
		const int Default_Size = 30;
		public Transform player_pos;
		static GUIStyle text_style=null;
		void Start()
		{
			// The style is static, so the first Start to run builds it for every instance.
			if (text_style==null)
			{
				text_style = new GUIStyle();
				text_style.richText = true;
				text_style.fontSize = Default_Size;
				text_style.normal.textColor = Color.yellow;
			}
		}

		void Update()
		{
			if (!this.player_pos)
			{
				GameObject.DestroyImmediate(this.gameObject);
				return;
			}
            this.transform.position = player_pos.position+Vector3.left;
		}

		void OnGUI()
		{
			if (!Camera.main)
			{
				return;
			}

			var pos = Camera.main.WorldToScreenPoint(this.transform.position);
			GUI.Label(new Rect(pos.x - 200, Screen.height - (pos.y - 15), 400, Default_Size), this.transform.position.ToString(), text_style);
		}
	}
}
