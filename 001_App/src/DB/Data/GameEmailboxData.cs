/*
 * Serializable mailbox that holds its emails in one Inbox list of GameEmailData.
 */
using System;
using System.Collections.Generic;

namespace App.DB.Data {

    [Serializable]
    public class GameEmailboxData {
        /// <summary>
        /// Newest first.
        /// </summary>
        public List<GameEmailData> Inbox;
    }
}
