/*
 * Serializable colour settings for the generator: skin and hair each pair one In string with a
 * list of Out strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataTypes.Generator
{
    [Serializable]
    public struct _AlienRaceGeneratorColors
    {
        public _AlienRaceGeneratorColorsSkin Skin;
        public _AlienRaceGeneratorColorsSkin Hair;
    }

    [Serializable]
    public struct _AlienRaceGeneratorColorsSkin
    {
        public string In;
        public List<string> Out;
    }
}
