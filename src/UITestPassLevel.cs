/*
 * Hides its own GameObject whenever enabled; its click handler zeroes the board's four target
 * counters.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Parse;

public class UITestPassLevel : MonoBehaviour {

	public Board board;

	void OnEnable() {
		this.gameObject.SetActive (false);
	}

	/// <summary>
	/// Zeroes all four remaining-target counters on the referenced board.
	/// </summary>
	public void OnClick() {
		board.target1Left = 0;
		board.target2Left = 0;
		board.target3Left = 0;
		board.target4Left = 0;
	}

}
