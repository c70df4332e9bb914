/*
 * Deactivates its object each time it is enabled; OnClick opens the Bridge's mediation test suite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITestAds : MonoBehaviour
{
	void OnEnable()
	{
		gameObject.SetActive(false);
	}

	public void OnClick()
	{
		AlleTro.Bridge.showMediationTestSuiteHeyzapAds();
	}
}
