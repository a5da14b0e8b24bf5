/*
 * Keeps track of whether a door is open and fires the Animator's Open or Close trigger, plus an
 * optional sound, only when that state actually changes.
 */
using Common.Audio;
using UnityEngine;

public class CabinDoorView : MonoBehaviour
{
	private static readonly int OpenTrigger = Animator.StringToHash("Open");
	private static readonly int CloseTrigger = Animator.StringToHash("Close");

	[SerializeField] private SFX openSFX;
	[SerializeField] private SFX closeSFX;

	private bool opened;

	public bool IsOpened => opened;

	public void Open()
	{
		if (!opened)
		{
			opened = true;
			GetComponent<Animator>().SetTrigger(OpenTrigger);

			if (openSFX)
			{
				openSFX.Play(gameObject);
			}
		}
	}

	public void Close()
	{
		if (opened)
		{
			opened = false;
			GetComponent<Animator>().SetTrigger(CloseTrigger);

			if (closeSFX)
			{
				closeSFX.Play(gameObject);
			}
		}
	}

	public void Toggle()
	{
		// Toggle goes through Open or Close, so the same guards and sounds apply.
		if (opened)
			Close();
		else
			Open();
	}
}
