/*
 * Converts an object to data of type T; T is covariant.
 */
using DataTypes;
using DataTypes.Generator;
using DataTypes.Story;
using Game;
using Newtonsoft.Json;
using UnityEngine;

namespace App.DB.Support
{
    public interface ILoadableData<out T>
    {
        T ToData();
    }
}
