/*
 * Serializable record of one in-game email: uid, read, archived, important and notify flags,
 * channel and addresses, subject, creation date, and a string Content alongside a GameContent
 * Message.
 */
using System;
using App.Game;
using App.Game.Content;

namespace App.DB.Data {

    [Serializable]
    public class GameEmailData {
        public string Uid;
        public bool Read;
        public bool Archived;
        public string Channel;
        public string From;
        public string To;
        public string Subject;
        public GameDate CreatedAt;
        public string Content;
        public GameContent Message;
        public bool Important;
        public bool Notify;
    }
}
