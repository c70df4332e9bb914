/*
 * Sizes this object's RectTransform once at start so it fits the listed images stacked vertically.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIScrollContent : MonoBehaviour
{
	public List<RawImage> images = new List<RawImage>();

	void Start ()
	{
		float totalHeight = 0;
		foreach (RawImage image in images) {
			totalHeight += image.rectTransform.rect.height;
		}
		// Width stays 720; height is the summed image heights plus 400, e.g. 300 + 500 gives 1200.
		GetComponent<RectTransform>().sizeDelta = new Vector3(720, totalHeight + 400, 0);
	}
}
