/*
 * Empty marker component; DisallowMultipleComponent allows at most one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class UITemplate : MonoBehaviour
{
	
}
