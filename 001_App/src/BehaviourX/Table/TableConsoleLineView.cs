/*
 * One console line whose methods run Initialize first and return the view for chaining: Write
 * appends, WriteLn replaces, and PrintLn kills any running tween, then types the text linearly
 * over 0.5 seconds before calling onDone.
 */
using System;
using Common.Unity;
using Common.Unity.Attributes;
using TMPro;
using DG.Tweening;

namespace App.BehaviourX.Table {
	public class TableConsoleLineView : AbstractComponent {

		[Member("Canvas.Text")]
		private TMP_Text uiText;

		public TableConsoleLineView Write(string text) {
			this.Initialize();
			this.uiText.text += text;
			return this;
		}
		
		public TableConsoleLineView WriteLn(string text) {
			this.Initialize();
			this.uiText.text = text;
			return this;
		}

		public TableConsoleLineView PrintLn(string text, Action onDone = null) {
			this.Initialize();
			this.uiText.DOKill();
			this.uiText.text = "";
			this.uiText.DOText(text, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
				onDone?.Invoke();
			}).Play();
			return this;
		}
	}
}
