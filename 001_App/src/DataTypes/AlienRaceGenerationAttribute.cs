/*
 * Serializable pair of a code string and an array of option strings, both readable and writable
 * through properties.
 */
using System;
using Common.Types;
using Common;
using Common.Ext;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;

namespace App.DataTypes
{
    [Serializable]
    public class AlienRaceGenerationAttribute
    {
        [SerializeField] private string code;
        [SerializeField] private string[] options;
        public string Code { get => code; set => code = value; }
        public string[] Options { get => options; set => options = value; }
    }
}
