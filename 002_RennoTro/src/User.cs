namespace RennoTro
{
    /// <summary>
    /// Klasse für Variablen des Nutzers.
    /// </summary>
    public class User
    {
        #region Vars
        /// <summary>
        /// Definiert das Geschlecht des Users.
        /// </summary>
        public static int Gender = 0;

        /// <summary>
        /// Definiert das Gewicht des Users.
        /// </summary>
        public static double Weight = 70;

        /// <summary>
        /// Definiert das Alter des Users.
        /// </summary>
        public static double Age = 30;

        /// <summary>
        /// Definiert die Größe des Users.
        /// </summary>
        public static double Size = 175;

        /// <summary>
        /// Definiert die Aktivität des Users.
        /// </summary>
        public static Session.Activities Activity = Session.Activities.running;

        /// <summary>
        /// Definiert die E-Mailaddresse des Users.
        /// </summary>
        public static string EMail = "";

        #region Facebook

        /// <summary>
        /// Die FBID des Users.
        /// </summary>
        public static string FBID = "";

        #endregion

        #region Twitter
        /// <summary>
        /// Twitter credentials of the user, empty until set elsewhere.
        /// </summary>
        public static string Tw_accessToken = "";
        public static string Tw_accessTokenSecret = "";
        public static string Tw_userID = "";
        public static string Tw_userScreenName = "";
        #endregion

        #endregion
    }
}
