/*
 * Supplies a title, description and image for inspection, can report whether inspection is
 * possible, and can hand over another inspectable.
 */
using UnityEngine;

namespace App.DataTypes.Support
{
    public interface IInspectable
    {
        bool IsAbleToInspect();
        IInspectable GetInspectable();

        string GetInspectedTitle();
        string GetInspectedDescription();
        Sprite GetInspectedImage();
    }
}
