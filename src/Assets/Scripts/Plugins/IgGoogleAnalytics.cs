/*
 * Sends analytics hits to the Google Analytics collect URL through a queue that is drained one
 * request at a time. Event, StartSession and EndSession each build a form of common parameters
 * plus their own fields and enqueue it. Process runs on IgApp's pulse: it finishes the in-flight
 * WWW, reports success to that request's callback, then starts the next queued request while the
 * network is reachable. Events are dropped unless StartSession ran first. EventBgn and EventEnd
 * time a token in milliseconds, and MakeLabel builds escaped name=value labels.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

internal class IgGoogleAnalytics : IgSingletonClassic<IgGoogleAnalytics>
{
    struct Request
    {
        public WWWForm form;
        public Action<bool> onFinish;
    }

    readonly Queue<Request> requestsQueue = new Queue<Request>();

    string userAgent;
    string customerId;

    string screenResolution;
    string viewportSize;
    string userLanguage;

    WWW request;
    Action<bool> onFinishRequest;

    bool startedSession;

    readonly Dictionary<string, float> beginEvents = new Dictionary<string, float>();

    static readonly string googleURL = "http://www.google-analytics.com/collect";
    static readonly string customerUUIDKey = "GOOGLE_USER_UUID";

    public IgGoogleAnalytics()
    {
        userAgent = "Mozilla/5.0 (Unknown 1.0; Unknown; )";
        // The client id is kept in PlayerPrefs so a device keeps one id across runs. A new UUID is
        // made and stored only when none is saved.
        customerId = PlayerPrefs.GetString( customerUUIDKey, string.Empty );
        if ( string.IsNullOrEmpty( customerId ) )
        {
            customerId = IgUtils.MakeUUID();
            PlayerPrefs.SetString( customerUUIDKey, customerId );

        }
        // Fallback for when MakeUUID returned nothing. This random id is not written to
        // PlayerPrefs.
        if ( string.IsNullOrEmpty(customerId) )
            customerId = "unknown-" + UnityEngine.Random.Range( 0, 1000000 );

        screenResolution = Screen.width + "x" + Screen.height;
        viewportSize     = Screen.currentResolution.width + "x" + Screen.currentResolution.height;
        userLanguage     = Application.systemLanguage.ToString();

        // Hooks Process onto IgApp's pulse with 0.1f. Without this, nothing in the queue is ever
        // sent.
        IgSingletonMonoBehaviourAuto<IgApp>.i.AddPulse( Process, 0.1f );
    }

    public string playerId
    {
        get
        {
            return customerId;
        }
    }

    /// <summary>
    /// Builds the fields every hit shares from IgStatistics and the values captured in the
    /// constructor. The aid field is added only when it is non-null.
    /// </summary>
    WWWForm CreateCommonParameters()
    {
        var form = new WWWForm();

        form.AddField( "v", (int)1 );
        form.AddField( "tid", IgStatistics.googleProfileId );
        form.AddField( "an", IgStatistics.applicationName );
        var aid = IgStatistics.googleAID;
        if ( aid != null ) form.AddField( "aid", aid );
        form.AddField( "av", IgStatistics.appSign );
        form.AddField( "cid", customerId );
        form.AddField( "sr", screenResolution );
        form.AddField( "vp", viewportSize );
        form.AddField( "ul", userLanguage );

        return form;
    }

    public void Event( string category, string action, string label )
    {
        Event( category, action, label, 0 );
    }

    public void Event( string category, string action, string label, int value )
    {
        Event( category, action, label, value, null );
    }

    public void Event( string category, string action, string label, int value, Action<bool> onFinish )
    {
        // Events before StartSession or after EndSession are discarded rather than queued, and
        // their onFinish is never called.
        if ( !startedSession )
            return;

        var form = CreateCommonParameters();

        form.AddField( "t", "event" );
        form.AddField( "ec", category );
        form.AddField( "el", label );
        form.AddField( "ea", action );
        form.AddField( "ev", value );

        var request = new Request();
        request.form   = form;
        request.onFinish = onFinish;

        requestsQueue.Enqueue( request );
    }

    public void EventBgn( string token )
    {
        // Restarting a token overwrites its start time instead of throwing on the duplicate key.
        if ( beginEvents.ContainsKey( token ) ) beginEvents.Remove( token );
        beginEvents.Add( token, Time.time );
    }

    public void EventEnd( string token )
    {
        float bgn;
        int val = 0;
        if ( beginEvents.TryGetValue( token, out bgn ) )
        {
            beginEvents.Remove( token );
            // Elapsed game time in milliseconds: a token started at Time.time 2.0 and ended at
            // 3.25 gives 1250. An unknown token still sends an event, with value 0.
            val = Mathf.RoundToInt( (Time.time - bgn) * 1000.0f );
            if ( val < 0 ) val = 0;
        }

        Event( "Timing", token, "end", val );
    }

    public void StartSession()
    {
        if ( startedSession )
            return;

        var form = CreateCommonParameters();

        form.AddField( "sc", "start" );

        var request = new Request();
        request.form = form;

        requestsQueue.Enqueue( request );

        // Set only after the start hit is queued, so a second call is ignored and later events are
        // accepted.
        startedSession = true;
    }

    public void EndSession()
    {
        if ( !startedSession )
            return;

        var form = CreateCommonParameters();

        form.AddField( "sc", "end" );

        var request = new Request();
        request.form = form;

        requestsQueue.Enqueue( request );

        // Cleared after the end hit is queued, so later events are dropped until the next
        // StartSession.
        startedSession = false;
    }

    void Process(float t)
    {
        // Only one WWW is in flight at a time. A new one starts only after the previous one is
        // done and its callback has run.
        if ( request != null )
        {
            if ( !request.isDone )
                return;

            // Any non-empty error text counts as failure for the callback.
            bool isError = !string.IsNullOrEmpty( request.error );

            if ( onFinishRequest != null )
                onFinishRequest( !isError );
            
            request = null;
            onFinishRequest = null;
        }

        if ( requestsQueue.Count == 0 )
            return;
        
        // While offline the queue is kept intact, and sending resumes on a later pulse.
        if ( Application.internetReachability == NetworkReachability.NotReachable )
            return;

        var headers = new Dictionary<string, string>();
        headers["User-Agent"] = userAgent;

        var next = requestsQueue.Dequeue();
        // Supplying form data makes this a POST, sent with the fixed User-Agent header.
        this.request = new WWW( googleURL, next.form.data, headers );
        this.onFinishRequest = next.onFinish;
    }

    public bool IsProcessing()
    {
        // True while hits are queued or in flight, but false while offline even if some are
        // pending.
        return ( requestsQueue.Count > 0 || request != null ) && Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static string ConvertStringToEvent( string s )
    {
        if ( s == null )    return string.Empty;
        // Replaces ' with '1 first, then " with '2, so every apostrophe in the output begins an
        // escape pair. For example, id'123 becomes id'1123.
        string s1 = s.Replace( "'", "'1" );
        return s1.Replace( "\"", "'2" );
    }

    public static string ConvertStringFromEvent( string s )
    {
        if ( s == null )    return string.Empty;
        // '2 is replaced before '1. The text '2 encodes to '12, and replacing '1 first would turn
        // it back into '2 and then wrongly into a double quote.
        string s1 = s.Replace( "'2", "\"" );
        return s1.Replace( "'1", "'" );
    }

    /// <summary>
    /// Round-trip checks of the escaping, including inputs that already contain '1 or '2 sequences.
    /// </summary>
    public static void Test()
    {

        string id = "id123";
        IgUtils.Assert( ConvertStringFromEvent( ConvertStringToEvent( id ) ) == id );
                   id = "id\"123";
        IgUtils.Assert( ConvertStringFromEvent( ConvertStringToEvent( id ) ) == id );
                   id = "id'123";
        IgUtils.Assert( ConvertStringFromEvent( ConvertStringToEvent( id ) ) == id );
                   id = "id'1'2'3";
        IgUtils.Assert( ConvertStringFromEvent( ConvertStringToEvent( id ) ) == id );
                   id = "id\"1\"2\"3";
        IgUtils.Assert( ConvertStringFromEvent( ConvertStringToEvent( id ) ) == id );
    }

    public static string MakeLabel( string[] prms )
    {
        if ( prms == null || prms.Length < 2 )
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        // Reads prms as name, value pairs and ignores an odd trailing element. For
        // {"mode","a","click","1"} the result is "mode"="a","click"="1".
        for ( int i = 0; i + 1 < prms.Length; i += 2 )
        {
            if ( i != 0 ) sb.Append( ',' );
            sb.Append('"');
            sb.Append( ConvertStringToEvent(prms[i]) );
            sb.Append('"');
            sb.Append('=');
            sb.Append('"');
            sb.Append( ConvertStringToEvent(prms[i + 1]) );
            sb.Append('"');
        }

        return sb.ToString();
    }
}
