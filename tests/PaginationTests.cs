/*
 * Builds a PaginationView from scratch: a Pages list view whose Item template holds a text, plus
 * Next and Previous buttons. All of it is created while the root is inactive. One frame lets the
 * view set itself up. A click on Next is then checked against the current page, the page-changed
 * events and the page labels listed.
 */
using System.Collections.Generic;
using System.Linq;
using Common.UX;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PaginationTests
    {
        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        [Fact]
        public void NextButtonMovesToTheNextPageAndTheListShowsAWindowOfPages()
        {
            var root = new GameObject("Pagination", typeof(RectTransform));
            // Children are added while the root is inactive, so they exist by the time activation
            // starts the components.
            root.SetActive(false);
            var pages = Child(root, "Pages");
            pages.AddComponent<ListView>();
            Child(Child(pages, "Item"), "Text").AddComponent<TextMeshProUGUI>();
            var next = Child(root, "Next").AddComponent<Button>();
            Child(root, "Previous").AddComponent<Button>();
            var pagination = root.AddComponent<PaginationView>();
            root.SetActive(true);
            EngineLoop.Frame();

            var changes = new List<int>();
            pagination.OnPageChanged.AddListener(changes.Add);
            pagination.PageCount = 20;
            next.OnPointerClick(new PointerEventData(EventSystem.current));
            EngineLoop.Run(0.1f);

            Assert.Equal(1, pagination.CurrentPage);
            Assert.Equal(new[] { 1 }, changes);
            var shown = pages.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            // With 20 pages and page index 1, the labels run from 1 to 9, then an ellipsis, then
            // the last page, 20.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "...", "20" }, shown);
            Object.DestroyImmediate(root);
        }
    }
}
