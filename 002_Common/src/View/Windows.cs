/*
 * Static helpers build common dialogs (text input, yes/no confirmation, message and template-based
 * windows) through the WindowManager from Dependency. A static stack tracks the modal dialogs
 * opened here: InputText and Confirm push their window after showing it and pop it when the window
 * is dismissed, and IsModalShowing reads the stack's count. The show and hide hooks pass straight
 * through to static members of WindowView.
 */
using System;
using System.Collections.Generic;
using Common.DI;
using Common.Types;
using Common.UX;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// ReSharper disable once CheckNamespace
namespace Common.View
{
    using Ext = Common.Unity.Ext.TransformExtension;

    public static class Windows
    {
        /// <summary>
        /// Cleared at subsystem registration so that modals from an earlier play session do not
        /// remain counted.
        /// </summary>
        private static readonly Stack<WindowView> modals = new();
        public static Action<WindowView> OnWindowShow { get => WindowView.OnWindowShow; set => WindowView.OnWindowShow = value; }
        public static Action<WindowView, object> OnWindowHide { get => WindowView.OnWindowHide; set => WindowView.OnWindowHide = value; }

        public static bool IsModalShowing => modals.Count > 0;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            modals.Clear();
        }

        public static WindowView InputText(
            string value = "",
            string placeholder = null,
            string label = null,
            string title = null,
            string description = null,
            Action<string> onInput = null,
            Action onShow = null,
            Action onHide = null,
            int charLimit = 0)
        {
            // Requires a registered "InputText" content template; WindowManager throws otherwise.
            var wnd = CreateByTemplate("InputText");
            if (!string.IsNullOrWhiteSpace(title))
                wnd.SetTitle(title);

            if (!Ext.TryFindDeepChild<TMP_InputField>(wnd.Transform, "InputField", out var inputField))
                throw new Exception("InputText window must have 'InputField' object (TMP_InputField)");

            // Removes handlers that came with the template before adding this window's own.
            inputField.onEndEdit.RemoveAllListeners();
            inputField.onEndEdit.AddListener(s =>
            {
                // Only ending the edit with Return confirms. Ending it any other way leaves the
                // window open.
                if (UnityEngine.Input.GetKeyDown(KeyCode.Return))
                {
                    wnd.Result = "ok";
                    wnd.Hide();
                }
            });

            inputField.text = value;

            if (placeholder != null && inputField.placeholder.TryGetComponent(out TMP_Text ph))
                ph.text = placeholder;

            // A limit of 0 means TMP_InputField does not cap the length.
            inputField.characterLimit = charLimit;

            if (Ext.TryFindDeepChild<TMP_Text>(wnd.transform, "Label", out var l))
            {
                // An empty label falls back to the translated "input.text.label". Whitespace-only
                // text hides the label.
                l.text = string.IsNullOrEmpty(label) ? "input.text.label".T() : label;
                l.gameObject.SetActive(!string.IsNullOrWhiteSpace(l.text));
            }

            if (Ext.TryFindDeepChild<TMP_Text>(wnd.transform, "Description", out var d))
            {
                d.text = description;
                // A null or blank description hides its text object.
                d.gameObject.SetActive(!string.IsNullOrWhiteSpace(d.text));
            }

            wnd.SetButtons(
                new ListViewItem("button.ok".T())
                {
                    Value = "ok"
                },
                new ListViewItem("button.cancel".T())
                {
                    Value = "cancel"
                });

            // On show, selects the field and simulates a click so that typing goes straight into
            // it.
            wnd.OnShow = () =>
            {
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                inputField.OnPointerClick(new PointerEventData(EventSystem.current));
                onShow?.Invoke();
            };
            wnd.OnResult(result =>
            {
                // Only the "ok" result passes the text on. Cancel or any other result still runs
                // onHide and pops the stack.
                if ((result as string) == "ok")
                    onInput?.Invoke(inputField.text);

                onHide?.Invoke();
                modals.Pop();
            });
            // Shown before being pushed; InputText pops in its result callback, while Confirm pops in
            // OnHide.
            wnd.SetDestroyOnHide().ShowModal(false);

            modals.Push(wnd);

            return wnd;
        }

        public static WindowView Confirm(
            string question,
            string title = "confirm.title",
            Sprite image = null,
            Action onYes = null,
            Action onNo = null,
            Action<bool> onResult = null)
        {
            // Uses a plain window rather than a template. The title is translated, so the default
            // key "confirm.title" becomes localized text.
            var wnd = Dependency.Get<WindowManager>()
                .NewWindow()
                .SetText(question)
                .SetImage(image)
                .SetTitle(title.T())
                .SetButtons(new ListViewItem("button.yes".T())
                {
                    Value = "yes"
                }, new ListViewItem("button.no".T())
                {
                    Value = "no"
                });

            wnd.OnHide = value =>
            {
                // Any value other than "yes", including null, counts as a no, and onResult then
                // receives false.
                if ((value as string) == "yes")
                    onYes?.Invoke();
                else
                    onNo?.Invoke();

                onResult?.Invoke((value as string) == "yes");
                modals.Pop();
            };
            wnd.SetDestroyOnHide().ShowModal(false);

            modals.Push(wnd);

            return wnd;
        }

        public static WindowView CreateMessage(string text = null, string title = null, Sprite image = null)
        {
            // Builds the window without showing it or pushing it onto the modal stack; the caller
            // must show it.
            return Dependency.Get<WindowManager>()
                .NewWindow()
                .SetText(text)
                .SetImage(image)
                .SetTitle(title)
                .SetDestroyOnHide()
                .SetButtons(new ListViewItem("button.ok".T()));
        }

        public static WindowView ShowByTemplate(string template, object content = null)
        {
            var wnd = CreateByTemplate(template, content);
            // Shown with Show, not ShowModal, and not tracked in the modal stack.
            wnd.Show();
            return wnd;
        }

        public static WindowView CreateByTemplate(string template, object context = null)
        {
            return Dependency.Get<WindowManager>().NewWindow(template, context);
        }
    }
}
