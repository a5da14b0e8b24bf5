/*
 * Data for one highlight step: code and tag strings plus a HighlightElement callback.
 */
using System;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace Common.View
{
	public struct HighlightElementStep
	{
		public string Code;
		public string Tag;
		public Action<HighlightElement> OnDone;
	}
}
