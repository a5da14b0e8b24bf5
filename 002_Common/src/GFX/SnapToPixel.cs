/*
 * Calls the transform's SnapToPixel extension at start and in each LateUpdate.
 */
using Common.Unity.Ext;
using UnityEngine;

namespace Common.GFX
{
	public class SnapToPixel : MonoBehaviour
	{
		private void Start()
		{
			transform.SnapToPixel();
		}

		private void LateUpdate()
		{
			transform.SnapToPixel();
		}
	}
}
