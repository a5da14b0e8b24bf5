/*
 * Serializable level entry with an index, a title and a value. Title's getter translates through
 * L18N.T while its setter stores raw text, so setting a title and reading it back may return
 * different text.
 */
using System;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Story {
    [Serializable]
    public class StoryResourceLevel {
        [SerializeField] private int index = 0;
        [SerializeField] private string title;
        [SerializeField] private int value = 0;

        public string Title {
            get => L18N.T(title);
            set => title = value;
        }

        public int Value {
            get => value;
            set => this.value = value;
        }

        public int Index {
            get => index;
            set => index = value;
        }
    }
}
