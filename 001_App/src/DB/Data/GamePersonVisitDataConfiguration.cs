using System;

namespace App.DB.Data {

    /// <summary>
    /// Choices of a visit whose species appearance is configurable.
    /// </summary>
    [Serializable]
    public class GamePersonVisitDataConfiguration {
        public int Skin;
    }
}
