/*
 * Serializable list of colors that can be edited in the Unity inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Space {
    [Serializable]
    public class MiniSpaceshipViewColorSchema {
        public List<Color> Out;
    }
}
