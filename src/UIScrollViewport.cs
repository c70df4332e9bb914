/*
 * Sets this object's RectTransform to a fixed 720 by 1280 once at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollViewport : MonoBehaviour
{
	void Start ()
	{
		GetComponent<RectTransform>().sizeDelta = new Vector3(720, 1280, 0);
	}
}
