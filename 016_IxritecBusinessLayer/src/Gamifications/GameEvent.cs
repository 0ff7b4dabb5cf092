using System;

namespace Ixritec.BusinessLayer.Gamifications
{
    /// <summary>
    /// One game event as stored in the local event table and uploaded to the server; the meaning of
    /// the three reference values depends on Type.
    /// </summary>
    public class GameEvent
    {
        /// <summary>
        /// ID gre
        /// </summary>
        public int GameId;

        /// <summary>
        /// Dogaaj unikalni ID
        /// </summary>
        public Guid Guid;

        /// <summary>
        /// Tip dogaaja
        /// </summary>
        public int Type;

        /// <summary>
        /// Referentni podatak 1
        /// </summary>
        public int? RefValue1;

        /// <summary>
        /// Referentni podatak 2
        /// </summary>
        public string RefValue2;

        /// <summary>
        /// Referentni podatak 3
        /// </summary>
        public int? RefValue3;

        /// <summary>
        /// UTC timestamp dogaaja
        /// </summary>
        public DateTime Timestamp;
    }
}
