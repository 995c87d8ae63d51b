namespace RennoTro.lang {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder erstellen Sie Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RennoTro.lang.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string abouthelp {
            get {
                return ResourceManager.GetString("abouthelp", resourceCulture);
            }
        }
        
        public static string aboutstring {
            get {
                return ResourceManager.GetString("aboutstring", resourceCulture);
            }
        }
        
        public static string activeunderlockscreen {
            get {
                return ResourceManager.GetString("activeunderlockscreen", resourceCulture);
            }
        }
        
        public static string activity {
            get {
                return ResourceManager.GetString("activity", resourceCulture);
            }
        }
        
        public static string age {
            get {
                return ResourceManager.GetString("age", resourceCulture);
            }
        }
        
        public static string altitude {
            get {
                return ResourceManager.GetString("altitude", resourceCulture);
            }
        }
        
        public static string avpace {
            get {
                return ResourceManager.GetString("avpace", resourceCulture);
            }
        }
        
        public static string avspeed {
            get {
                return ResourceManager.GetString("avspeed", resourceCulture);
            }
        }
        
        public static string backkeywarning {
            get {
                return ResourceManager.GetString("backkeywarning", resourceCulture);
            }
        }
        
        public static string bicycling {
            get {
                return ResourceManager.GetString("bicycling", resourceCulture);
            }
        }
        
        public static string buy {
            get {
                return ResourceManager.GetString("buy", resourceCulture);
            }
        }
        
        public static string calories {
            get {
                return ResourceManager.GetString("calories", resourceCulture);
            }
        }
        
        public static string chooseitems {
            get {
                return ResourceManager.GetString("chooseitems", resourceCulture);
            }
        }
        
        public static string cm {
            get {
                return ResourceManager.GetString("cm", resourceCulture);
            }
        }
        
        public static string deletesession {
            get {
                return ResourceManager.GetString("deletesession", resourceCulture);
            }
        }
        
        public static string diagramvalue {
            get {
                return ResourceManager.GetString("diagramvalue", resourceCulture);
            }
        }
        
        public static string disableactivelockscreen {
            get {
                return ResourceManager.GetString("disableactivelockscreen", resourceCulture);
            }
        }
        
        public static string disablelocationservice {
            get {
                return ResourceManager.GetString("disablelocationservice", resourceCulture);
            }
        }
        
        public static string distance {
            get {
                return ResourceManager.GetString("distance", resourceCulture);
            }
        }
        
        public static string elapsedtime {
            get {
                return ResourceManager.GetString("elapsedtime", resourceCulture);
            }
        }
        
        public static string email {
            get {
                return ResourceManager.GetString("email", resourceCulture);
            }
        }
        
        public static string enteremail {
            get {
                return ResourceManager.GetString("enteremail", resourceCulture);
            }
        }
        
        public static string exportfacebook {
            get {
                return ResourceManager.GetString("exportfacebook", resourceCulture);
            }
        }
        
        public static string exportfacebook2 {
            get {
                return ResourceManager.GetString("exportfacebook2", resourceCulture);
            }
        }
        
        public static string exportsuccessful {
            get {
                return ResourceManager.GetString("exportsuccessful", resourceCulture);
            }
        }
        
        public static string exporttwitter {
            get {
                return ResourceManager.GetString("exporttwitter", resourceCulture);
            }
        }
        
        public static string favoriteactivity {
            get {
                return ResourceManager.GetString("favoriteactivity", resourceCulture);
            }
        }
        
        public static string feet {
            get {
                return ResourceManager.GetString("feet", resourceCulture);
            }
        }
        
        public static string female {
            get {
                return ResourceManager.GetString("female", resourceCulture);
            }
        }
        
        public static string firstlaunch {
            get {
                return ResourceManager.GetString("firstlaunch", resourceCulture);
            }
        }
        
        public static string frequency {
            get {
                return ResourceManager.GetString("frequency", resourceCulture);
            }
        }
        
        public static string gender {
            get {
                return ResourceManager.GetString("gender", resourceCulture);
            }
        }

        public static string gps
        {
            get
            {
                return ResourceManager.GetString("gps", resourceCulture);
            }
        }

        public static string gpsdisable
        {
            get
            {
                return ResourceManager.GetString("gpsdisable", resourceCulture);
            }
        }

        public static string gpsenable
        {
            get
            {
                return ResourceManager.GetString("gpsenable", resourceCulture);
            }
        }

        public static string gpsinit
        {
            get
            {
                return ResourceManager.GetString("gpsinit", resourceCulture);
            }
        }

        public static string gpsoff
        {
            get
            {
                return ResourceManager.GetString("gpsoff", resourceCulture);
            }
        }

        public static string gpson
        {
            get
            {
                return ResourceManager.GetString("gpson", resourceCulture);
            }
        }

        public static string gpsprohibited
        {
            get
            {
                return ResourceManager.GetString("gpsprohibited", resourceCulture);
            }
        }

        public static string graphs {
            get {
                return ResourceManager.GetString("graphs", resourceCulture);
            }
        }
        
        public static string hiking {
            get {
                return ResourceManager.GetString("hiking", resourceCulture);
            }
        }
        
        public static string hour {
            get {
                return ResourceManager.GetString("hour", resourceCulture);
            }
        }
        
        public static string hours {
            get {
                return ResourceManager.GetString("hours", resourceCulture);
            }
        }
        
        public static string imperial {
            get {
                return ResourceManager.GetString("imperial", resourceCulture);
            }
        }
        
        public static string informationdisplay {
            get {
                return ResourceManager.GetString("informationdisplay", resourceCulture);
            }
        }
        
        public static string infospeechoutput {
            get {
                return ResourceManager.GetString("infospeechoutput", resourceCulture);
            }
        }
        
        public static string invalidemail {
            get {
                return ResourceManager.GetString("invalidemail", resourceCulture);
            }
        }
        
        public static string kcal {
            get {
                return ResourceManager.GetString("kcal", resourceCulture);
            }
        }
        
        public static string kg {
            get {
                return ResourceManager.GetString("kg", resourceCulture);
            }
        }
        
        public static string km {
            get {
                return ResourceManager.GetString("km", resourceCulture);
            }
        }
        
        public static string kph {
            get {
                return ResourceManager.GetString("kph", resourceCulture);
            }
        }
        
        public static string language {
            get {
                return ResourceManager.GetString("language", resourceCulture);
            }
        }
        
        public static string laptime {
            get {
                return ResourceManager.GetString("laptime", resourceCulture);
            }
        }
        
        public static string latitude {
            get {
                return ResourceManager.GetString("latitude", resourceCulture);
            }
        }
        
        public static string lb {
            get {
                return ResourceManager.GetString("lb", resourceCulture);
            }
        }
        
        public static string livetrack {
            get {
                return ResourceManager.GetString("livetrack", resourceCulture);
            }
        }
        
        public static string livetrackfacebook {
            get {
                return ResourceManager.GetString("livetrackfacebook", resourceCulture);
            }
        }
        
        public static string livetrackoff {
            get {
                return ResourceManager.GetString("livetrackoff", resourceCulture);
            }
        }
        
        public static string livetrackon {
            get {
                return ResourceManager.GetString("livetrackon", resourceCulture);
            }
        }
        
        public static string livetrackshare {
            get {
                return ResourceManager.GetString("livetrackshare", resourceCulture);
            }
        }
        
        public static string livetracktwitter {
            get {
                return ResourceManager.GetString("livetracktwitter", resourceCulture);
            }
        }
        
        public static string locationservice {
            get {
                return ResourceManager.GetString("locationservice", resourceCulture);
            }
        }
        
        public static string lockscreenrestart {
            get {
                return ResourceManager.GetString("lockscreenrestart", resourceCulture);
            }
        }
        
        public static string longitude {
            get {
                return ResourceManager.GetString("longitude", resourceCulture);
            }
        }
        
        public static string male {
            get {
                return ResourceManager.GetString("male", resourceCulture);
            }
        }
        
        public static string map {
            get {
                return ResourceManager.GetString("map", resourceCulture);
            }
        }
        
        public static string maxaltitude {
            get {
                return ResourceManager.GetString("maxaltitude", resourceCulture);
            }
        }
        
        public static string maxpace {
            get {
                return ResourceManager.GetString("maxpace", resourceCulture);
            }
        }
        
        public static string maxspeed {
            get {
                return ResourceManager.GetString("maxspeed", resourceCulture);
            }
        }
        
        public static string menunewsession {
            get {
                return ResourceManager.GetString("menunewsession", resourceCulture);
            }
        }
        
        public static string meter {
            get {
                return ResourceManager.GetString("meter", resourceCulture);
            }
        }
        
        public static string metric {
            get {
                return ResourceManager.GetString("metric", resourceCulture);
            }
        }
        
        public static string mile {
            get {
                return ResourceManager.GetString("mile", resourceCulture);
            }
        }
        
        public static string min1 {
            get {
                return ResourceManager.GetString("min1", resourceCulture);
            }
        }
        
        public static string min10 {
            get {
                return ResourceManager.GetString("min10", resourceCulture);
            }
        }
        
        public static string min2 {
            get {
                return ResourceManager.GetString("min2", resourceCulture);
            }
        }
        
        public static string min20 {
            get {
                return ResourceManager.GetString("min20", resourceCulture);
            }
        }
        
        public static string min3 {
            get {
                return ResourceManager.GetString("min3", resourceCulture);
            }
        }
        
        public static string min30 {
            get {
                return ResourceManager.GetString("min30", resourceCulture);
            }
        }
        
        public static string min5 {
            get {
                return ResourceManager.GetString("min5", resourceCulture);
            }
        }
        
        public static string min60 {
            get {
                return ResourceManager.GetString("min60", resourceCulture);
            }
        }
        
        public static string minute {
            get {
                return ResourceManager.GetString("minute", resourceCulture);
            }
        }
        
        public static string minutes {
            get {
                return ResourceManager.GetString("minutes", resourceCulture);
            }
        }
        
        public static string mph {
            get {
                return ResourceManager.GetString("mph", resourceCulture);
            }
        }
        
        public static string newactivitywarning {
            get {
                return ResourceManager.GetString("newactivitywarning", resourceCulture);
            }
        }
        
        public static string newsession {
            get {
                return ResourceManager.GetString("newsession", resourceCulture);
            }
        }
        
        public static string newsessionwarning {
            get {
                return ResourceManager.GetString("newsessionwarning", resourceCulture);
            }
        }
        
        public static string nosessionsfound {
            get {
                return ResourceManager.GetString("nosessionsfound", resourceCulture);
            }
        }
        
        public static string other {
            get {
                return ResourceManager.GetString("other", resourceCulture);
            }
        }
        
        public static string pace {
            get {
                return ResourceManager.GetString("pace", resourceCulture);
            }
        }
        
        public static string rollerblading {
            get {
                return ResourceManager.GetString("rollerblading", resourceCulture);
            }
        }
        
        public static string round {
            get {
                return ResourceManager.GetString("round", resourceCulture);
            }
        }
        
        public static string running {
            get {
                return ResourceManager.GetString("running", resourceCulture);
            }
        }
        
        public static string seconds {
            get {
                return ResourceManager.GetString("seconds", resourceCulture);
            }
        }
        
        public static string sessiondelete {
            get {
                return ResourceManager.GetString("sessiondelete", resourceCulture);
            }
        }
        
        public static string sessionemail {
            get {
                return ResourceManager.GetString("sessionemail", resourceCulture);
            }
        }
        
        public static string sessionload {
            get {
                return ResourceManager.GetString("sessionload", resourceCulture);
            }
        }
        
        public static string sessionloadwarning {
            get {
                return ResourceManager.GetString("sessionloadwarning", resourceCulture);
            }
        }
        
        public static string sessionname {
            get {
                return ResourceManager.GetString("sessionname", resourceCulture);
            }
        }
        
        public static string sessions {
            get {
                return ResourceManager.GetString("sessions", resourceCulture);
            }
        }
        
        public static string sessionsettings {
            get {
                return ResourceManager.GetString("sessionsettings", resourceCulture);
            }
        }
        
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        public static string settingsabout {
            get {
                return ResourceManager.GetString("settingsabout", resourceCulture);
            }
        }
        
        public static string settingsgeneral {
            get {
                return ResourceManager.GetString("settingsgeneral", resourceCulture);
            }
        }
        
        public static string settingsheadline {
            get {
                return ResourceManager.GetString("settingsheadline", resourceCulture);
            }
        }
        
        public static string settingsspeech {
            get {
                return ResourceManager.GetString("settingsspeech", resourceCulture);
            }
        }
        
        public static string settingsuser {
            get {
                return ResourceManager.GetString("settingsuser", resourceCulture);
            }
        }
        
        public static string size {
            get {
                return ResourceManager.GetString("size", resourceCulture);
            }
        }
        
        public static string skiing {
            get {
                return ResourceManager.GetString("skiing", resourceCulture);
            }
        }
        
        public static string snowshoeing {
            get {
                return ResourceManager.GetString("snowshoeing", resourceCulture);
            }
        }
        
        public static string speechaveragepace {
            get {
                return ResourceManager.GetString("speechaveragepace", resourceCulture);
            }
        }
        
        public static string speechaveragespeed {
            get {
                return ResourceManager.GetString("speechaveragespeed", resourceCulture);
            }
        }
        
        public static string speechoutput {
            get {
                return ResourceManager.GetString("speechoutput", resourceCulture);
            }
        }
        
        public static string speed {
            get {
                return ResourceManager.GetString("speed", resourceCulture);
            }
        }
        
        public static string split {
            get {
                return ResourceManager.GetString("split", resourceCulture);
            }
        }
        
        public static string start {
            get {
                return ResourceManager.GetString("start", resourceCulture);
            }
        }
        
        public static string stop {
            get {
                return ResourceManager.GetString("stop", resourceCulture);
            }
        }
        
        public static string swimming {
            get {
                return ResourceManager.GetString("swimming", resourceCulture);
            }
        }
        
        public static string totaltime {
            get {
                return ResourceManager.GetString("totaltime", resourceCulture);
            }
        }
        
        public static string units {
            get {
                return ResourceManager.GetString("units", resourceCulture);
            }
        }
        
        public static string volume {
            get {
                return ResourceManager.GetString("volume", resourceCulture);
            }
        }
        
        public static string walking {
            get {
                return ResourceManager.GetString("walking", resourceCulture);
            }
        }
        
        public static string weight {
            get {
                return ResourceManager.GetString("weight", resourceCulture);
            }
        }
        
        public static string welcome {
            get {
                return ResourceManager.GetString("welcome", resourceCulture);
            }
        }
    }
}
