/*
 * Serializable list of work contracts, as GameWorkContractData entries.
 */
using System;
using System.Collections.Generic;

namespace App.DB.Data {

    [Serializable]
    public class GameWorkHumanResourcesData {
        public List<GameWorkContractData> Contracts;
    }
}
