/*
 * Displays a run of RectTransform elements inside a masked rect and scrolls them by moving one
 * child "mover" object that every added element is parented to. OrderElements lays the elements
 * out one list-rect size apart along orientation. In INT mode the mover jumps to an element
 * (MoveTo) or animates between elements (ScroolTo sets the target, LateUpdate advances it). In
 * FLOAT mode it follows a 0..1 slider across the bounds of the first and last element. An optional
 * Slider and Scrollbar mirror the position and drive it back, drag and wheel input arrive through
 * SelectableControl events, and only elements near the mover's position that overlap the list rect
 * stay active. Start runs lazily from the public entry points, so they work before Unity has
 * started the component.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using System.Linq;
namespace UI4
{
    /// <summary>
    /// The Mask on this object clips the elements to its rect, and the same rect is the one
    /// RectsHasIntersection tests elements against.
    /// </summary>
    [RequireComponent( typeof( MaskableGraphic ) )]
    [RequireComponent( typeof( Mask ) )]
    [RequireComponent( typeof( RectTransform ) )]
    public class ScroolList : MonoBehaviour
  {
        /// <summary>
        /// Added to each element by AddElement/AddElements so that a change in an element's size
        /// re-runs layout and slider setup on the owning list.
        /// </summary>
        public class ScroolListTransformer : UIBehaviour {

            /// <summary>
            /// Set right after the component is added; while it is null, UpdateList does nothing.
            /// </summary>
            public ScroolList list;

            public void UpdateList()
            {
                if( list == null )
                    return;

                list.OrderElements();
                list.UpdateSlider();
            }
            /// <summary>
            /// Unity calls this whenever the element's rect size changes; layout is only redone in
            /// play mode.
            /// </summary>
            protected override void OnRectTransformDimensionsChange()
            {
                base.OnRectTransformDimensionsChange();
                if( Application.isPlaying )
                    UpdateList();
            }
        }
        /// <summary>
        /// INT steps through whole elements, with a whole-number slider over element indices; FLOAT
        /// pans continuously with a 0..1 slider over the content bounds.
        /// </summary>
        public enum Mode
        {
            INT,
            FLOAT
        }

        [SerializeField]
        Mode mode;
        [SerializeField]
        Slider slider;
        [SerializeField]
        Scrollbar bar;
        [SerializeField]
        IgGUIManager.CLICKS scroolSound;
        /// <summary>
        /// Optional inner rect whose edge gaps to this list's rect set the mover offsets returned
        /// by mover_delta; with none, those offsets are zero.
        /// </summary>
        [SerializeField]
        RectTransform extra_space;
        /// <summary>
        /// Created in Start when not assigned; it is reparented as the first child and all elements
        /// are placed under it, so moving it scrolls everything.
        /// </summary>
        [SerializeField]
        GameObject mover;
        [SerializeField]
        SelectableControl control;

        /// <summary>
        /// Two uses: UpdateActivation keeps elements active within this many indices of the mover's
        /// index, and with this many elements or fewer, INT mode hides the slider and LateUpdate
        /// does not animate.
        /// </summary>
        [ SerializeField, Range( 1, 20 ) ]
        int parameter_activation = 1;

        /// <summary>
        /// Layout step direction; each element is offset from the previous one by (width * x,
        /// height * y) of this rect, so (0,-1) stacks elements downward.
        /// </summary>
        [ SerializeField ]
        Vector2 orientation = (Vector3)Vector3.right;
        /// <summary>
        /// Squared to get the drag and wheel sensitivity; for example 0.25 gives a factor of
        /// 0.0625.
        /// </summary>
        [ SerializeField ]
        float control_scrool_perc = 0.25f;
        /// <summary>
        /// When set, OnEnable starts AutoScrool, which cycles through the elements.
        /// </summary>
        [ SerializeField ]
        bool auto_scrool;

        public Action onChangeCurrent;

        /// <summary>
        /// Added in Start and then set to null, so they are only used once.
        /// </summary>
        [ SerializeField ]
        RectTransform[] startElements;

        bool wasStarted;
        /// <summary>
        /// False while the slider and bar are hidden; drag and wheel input is ignored then.
        /// </summary>
        bool activeSlider;
        bool scrooling;
        /// <summary>
        /// Set by AutoScrool after each step it starts; it stops PlayScroolSound and is cleared
        /// when ScroolTo starts a fresh animation.
        /// </summary>
        bool scrooling_auto;
        /// <summary>
        /// Time elapsed in the current ScroolTo animation; it runs from 0 to scroolTime.
        /// </summary>
        float time;
        /// <summary>
        /// Drag distance collected in INT mode until it passes the step threshold; pointer down and
        /// pointer up reset it.
        /// </summary>
        Vector2 control_scrool_delta = Vector2.zero;

        /// <summary>
        /// Start and target indices of the running animation; LateUpdate interpolates the mover
        /// between them.
        /// </summary>
        int scrool_start;
        int scrool_end = 1;
        /// <summary>
        /// Whole part of the last interpolated step, compared each frame so the scroll sound plays
        /// once per element passed.
        /// </summary>
        int scrool_last = -1;

        /// <summary>
        /// Frame on which OnEnable last ran; -1 until then, and PlayScroolSound stays silent near
        /// this frame.
        /// </summary>
        int _lastFrame = -1;

        /// <summary>
        /// Returns the mover offset for one end of the range along the normalised orientation; a
        /// positive s uses the max-side edge gaps, a negative s the min-side gaps.
        /// </summary>
        Vector3 mover_delta( float s )
        {
            if( extra_space == null || orientation.sqrMagnitude < float.Epsilon ) {
                return Vector3.zero;
            }
            float x = orientation.x / orientation.magnitude;
            float y = orientation.y / orientation.magnitude;
            Rect rect = ( transform as RectTransform ).rect;
            Rect rect2 = extra_space.rect;
            // f is the gap between this rect's edge and extra_space's edge on the side s points to
            // along x; f2 is the same along y.
            float f = s * x > 0
                    ? rect.xMax - rect2.xMax
                    : rect2.xMin - rect.xMin;
            float f2 = s * y > 0
                    ? rect.yMax - rect2.yMax
                    : rect2.yMin - rect.yMin;
            // Example: orientation (1,0), width 400, and a gap f of 50 give 1 * |(200 - 50) * 1| =
            // 150, so (150,0,0); the y term is multiplied by 0.
            return s * Mathf.Abs( ( rect.width / 2 - f ) * x + ( rect.height / 2 - f2 ) * y ) * new Vector3( x, y, 0 );
        }

        int _current = -1;
        /// <summary>
        /// The element the list is at, or moving to; -1 when the list is empty.
        /// </summary>
        public int Current { 
            get { return _current; }
            // onChangeCurrent and UpdateSlider run only when the value actually changes.
            private set {
                if( _current != value ) {
                    _current = value;
                    if( onChangeCurrent != null )
                        onChangeCurrent();
                    UpdateSlider();
                }
                else {
                    _current = value;
                }
            } 
        }
        /// <summary>
        /// Order here is layout order; index i sits at i times the layout step inside the mover.
        /// </summary>
        public List<RectTransform> elements { get; private set; }
        public int Count { get { return elements != null ? elements.Count : 0; } }

        /// <summary>
        /// The wasStarted guard lets OnEnable, AddElements, OrderElements, MoveTo and ScroolTo call
        /// this early without running the setup twice.
        /// </summary>
        void Start()
        {
            if( wasStarted ) {
                return;
            }
            wasStarted = true;

            if( mover == null )
                mover = new GameObject( "mover" );
            mover.transform.SetParent( transform );
            mover.transform.localPosition = Vector3.zero;
            mover.transform.localScale = Vector3.one;
            mover.layer = gameObject.layer;
            // Sibling index 0 puts the mover before any other children of the list in the
            // hierarchy.
            mover.transform.SetSiblingIndex( 0 );

            elements = new List<RectTransform>();
            // _current starts at -1, so this does not fire onChangeCurrent.
            Current = -1;
            if( startElements != null )
                AddElements( startElements );
            // AddElements(startElements) runs after wasStarted is set, so it does not call Start
            // again.
            startElements = null;

            if( slider != null )
                slider.onValueChanged.AddListener( OnChangeSlider );
            if( bar != null )
                bar.onValueChanged.AddListener( OnChangeBar );
            UpdateSlider();
            // Hooks drag and wheel input from the serialized control; controls found inside added
            // elements are hooked in AddElement/AddElements.
            SetControl( control );
        }

     
        /// <summary>
        /// Shows or hides the slider and bar and loads them from the current state, then records
        /// the result in activeSlider for the input handlers.
        /// </summary>
        void UpdateSlider()
        {
            if( elements == null || elements.Count <= parameter_activation ) {
                // With few elements, INT mode, or an empty list, hides both controls. In FLOAT
                // mode it goes on to check whether the content fits inside the view.
                if( mode == Mode.INT || (elements == null || elements.Count == 0) ) {
                    if( slider != null )
                        slider.gameObject.SetActiveSafe( false, false );
                    if( bar != null )
                        bar.gameObject.SetActiveSafe( false, false );
                    activeSlider = false;
                    return;
                }
                // Bounds are taken only from the first and last element, in mover space, as the
                // min and max of their edges.
                if( mode == Mode.FLOAT ) {
                    var me = transform as RectTransform;
                    var firstElement = elements[ 0 ];
                    var secondElement = elements[ elements.Count - 1 ];
                    float minX = Mathf.Min( secondElement.localPosition.x + secondElement.rect.xMin,
                                                secondElement.localPosition.x + secondElement.rect.xMax,
                                                firstElement.localPosition.x + firstElement.rect.xMin,
                                                firstElement.localPosition.x + firstElement.rect.xMax );
                    float maxX = Mathf.Max( secondElement.localPosition.x + secondElement.rect.xMin,
                                                secondElement.localPosition.x + secondElement.rect.xMax,
                                                firstElement.localPosition.x + firstElement.rect.xMin,
                                                firstElement.localPosition.x + firstElement.rect.xMax );
                    float minY = Mathf.Min( secondElement.localPosition.y + secondElement.rect.yMin,
                                                secondElement.localPosition.y + secondElement.rect.yMax,
                                                firstElement.localPosition.y + firstElement.rect.yMin,
                                                firstElement.localPosition.y + firstElement.rect.yMax );
                    float maxY = Mathf.Max( secondElement.localPosition.y + secondElement.rect.yMin,
                                                secondElement.localPosition.y + secondElement.rect.yMax,
                                                firstElement.localPosition.y + firstElement.rect.yMin,
                                                firstElement.localPosition.y + firstElement.rect.yMax );
                    // The controls are hidden only when the content fits in both width and height.
                    if( Mathf.Abs( maxX - minX ) <= me.rect.width ) {
                        if( Mathf.Abs( maxY - minY ) <= me.rect.height ) {
                            if( slider != null )
                                slider.gameObject.SetActiveSafe( false, false );
                            if( bar != null )
                                bar.gameObject.SetActiveSafe( false, false );
                            activeSlider = false;
                            return;
                        }
                    }
                }
            }

            activeSlider = true;
            if( slider != null ) {
                var es = EventSystem.current;
                // A control is rewritten when the event system has selected something else, or
                // when EventSystemExtensions.UserHasAction reports no action; otherwise the value
                // a user is dragging is left alone.
                if( (es != null && es.currentSelectedGameObject != slider.gameObject) ||
                    !EventSystemExtensions.UserHasAction() ) {
                    slider.gameObject.SetActiveSafe( true, false );
                    if( mode == Mode.FLOAT ) {
                        slider.wholeNumbers = false;
                        slider.minValue = 0f;
                        slider.maxValue = 1f;
                        // In FLOAT mode, each refresh moves the slider back to 0.
                        slider.value = 0f;
                    }
                    if( mode == Mode.INT ) {
                        slider.wholeNumbers = true;
                        slider.minValue = 0f;
                        slider.maxValue = elements.Count - 1;
                        // INT example: 5 elements with Current 2 give a range of 0..4 and a value
                        // of 2.
                        slider.value = Current;
                    }
                }
            }
            if( bar != null ) {
                var es = EventSystem.current;
                if( (es != null && es.currentSelectedGameObject != bar.gameObject) ||
                    !EventSystemExtensions.UserHasAction() ) {
                    bar.gameObject.SetActiveSafe( true, false );
                    // One bar step per element; for example 5 elements with Current 2 give 2 / 4 =
                    // 0.5.
                    bar.numberOfSteps = elements.Count;
                    if( bar.numberOfSteps > 1 )
                        bar.value = Current / (float)( bar.numberOfSteps - 1 );
                    else
                        bar.value = 0f;
                }
            }

        }
        /// <summary>
        /// Listener for slider changes; checkObj true means only changes made while the slider is
        /// the selected object are applied, so values written by code are not fed back.
        /// </summary>
        void OnChangeSlider( float val )
        {
            OnChangeSliderImpl(val, true);
        }
        /// <summary>
        /// Moves the list to match a slider value and then copies it to the bar; the drag and wheel
        /// handlers pass checkObj false because the slider is not selected then.
        /// </summary>
        void OnChangeSliderImpl( float val, bool checkObj )
        {
            if( elements == null || elements.Count == 0 )
                return;
            
            // Runs when a slider exists or when there are no controls at all; with only a bar it
            // returns.
            if( slider != null || (slider == null && bar == null) ) {
                var es = EventSystem.current;
                if( slider != null ) {
                    if( checkObj && es != null && es.currentSelectedGameObject != slider.gameObject )
                        return;
                }
                if( mode == Mode.FLOAT ) {
                    var me = transform as RectTransform;
                    var firstElement = elements[ 0 ];
                    var secondElement = elements[ elements.Count - 1 ];
                    float minX = Mathf.Min( secondElement.localPosition.x + secondElement.rect.xMin, 
                                                secondElement.localPosition.x + secondElement.rect.xMax,
                                                firstElement.localPosition.x + firstElement.rect.xMin,
                                                firstElement.localPosition.x + firstElement.rect.xMax );
                    float maxX = Mathf.Max( secondElement.localPosition.x + secondElement.rect.xMin,
                                                secondElement.localPosition.x + secondElement.rect.xMax,
                                                firstElement.localPosition.x + firstElement.rect.xMin,
                                                firstElement.localPosition.x + firstElement.rect.xMax );
                    float minY = Mathf.Min( secondElement.localPosition.y + secondElement.rect.yMin,
                                                secondElement.localPosition.y + secondElement.rect.yMax,
                                                firstElement.localPosition.y + firstElement.rect.yMin,
                                                firstElement.localPosition.y + firstElement.rect.yMax );
                    float maxY = Mathf.Max( secondElement.localPosition.y + secondElement.rect.yMin,
                                                secondElement.localPosition.y + secondElement.rect.yMax,
                                                firstElement.localPosition.y + firstElement.rect.yMin,
                                                firstElement.localPosition.y + firstElement.rect.yMax );

                    // val 0 puts the content's maxY at h/2 and maxX at w/2, and val 1 puts minY at
                    // -h/2 and minX at -w/2; these are the view's edges when its pivot is centred.
                    // Example: maxY 100, minY -800, h 200 give newY 0 at val 0 and 700 at val 1.
                    float newY =  -maxY + me.rect.height / 2 + val * ( maxY - minY - me.rect.height );
                    float newX = -maxX + me.rect.width / 2 + val * ( maxX - minX - me.rect.width );
                    SetMoverPosition( new Vector3( newX, newY, 0 ) );
                }
                if( mode == Mode.INT )
                    ScroolTo( (int)val );
            }
            else
                return;
            
            // In FLOAT mode the bar takes the 0..1 value directly; in INT mode the index becomes a
            // fraction, for example 2 / (5 - 1) = 0.5.
            if( bar != null ) {
                if( bar.numberOfSteps <= 1 )
                    bar.value = 0;
                else 
                    bar.value = mode == Mode.FLOAT ? slider.value : slider.value / ( bar.numberOfSteps - 1 );
            }
        }
        /// <summary>
        /// Applies bar changes only while the bar is the selected object, so values written by
        /// UpdateSlider are ignored.
        /// </summary>
        void OnChangeBar( float v )
        {
            if( bar != null ) {
                var es = EventSystem.current;
                if( es != null && es.currentSelectedGameObject != bar.gameObject )
                    return;
                // Example: 5 steps at 0.5 give index 2; a value of 1 gives 5, which ScroolTo
                // clamps to 4.
                ScroolTo( (int)( bar.value * bar.numberOfSteps ) );
            }
            else
                return;
            // When the slider's listener fires from this change, it returns because the slider is
            // not selected.
            if( slider != null )
                slider.value = (int)( bar.value * bar.numberOfSteps );
        }

        /// <summary>
        /// Appends elements in order and skips nulls, then does a single layout, activation and
        /// slider refresh for the whole batch.
        /// </summary>
        public void AddElements( IEnumerable<RectTransform> ts )
        {
            if( ts == null )
                return;

            if( !wasStarted ) {
                Start();
            }
            foreach( var t in ts ) {
                if( t == null )
                    continue;
                t.SetParent( mover.transform );
                t.transform.localScale = Vector3.one;
                elements.Add( t );
                // The transformer lets a size change on this element trigger a relayout of the
                // list.
                var lt = t.gameObject.AddComponent<ScroolListTransformer>();
                lt.list = this;
                // Inactive children are included, so controls in hidden parts of an element are
                // hooked as well.
                var ctrl = t.gameObject.GetComponentsInChildren<SelectableControl>( true );
                if( ctrl != null ) {
                    foreach( var c in ctrl )
                        SetControl( c );
                }
            }
            OrderElements();
            UpdateActivation(true);
            UpdateSlider();
        }
        /// <summary>
        /// Inserts one element at ind, or at the end when ind is negative; an index above Count
        /// makes List.Insert throw.
        /// </summary>
        public void AddElement( RectTransform t, int ind = -1 )
        {
            if( !wasStarted ) {
                Start();
            }
            t.SetParent( mover.transform );
            t.transform.localScale = Vector3.one;
            if( ind < 0 )
                ind = elements.Count;
            elements.Insert( ind, t );
            
            var lt = t.gameObject.AddComponent<ScroolListTransformer>();
            lt.list = this;
            var ctrl = t.gameObject.GetComponentsInChildren<SelectableControl>( true );
            if( ctrl != null ) {
                foreach( var c in ctrl )
                    SetControl( c );
            }

            OrderElements();
            UpdateActivation(true);
            UpdateSlider();
        }

        /// <summary>
        /// Matches t by reference. The running animation is stopped even when t is not in the list.
        /// With dest false the object is only dropped from the list and stays under the mover.
        /// </summary>
        public void RemoveElement( RectTransform t, bool dest = true )
        {
            if( elements == null || elements.Count == 0 )
                return;
            int ind = elements.FindIndex(( RectTransform o ) => o == t);
            scrooling = false;
            if( ind == -1 )
                return;
            var et = elements[ ind ];
            elements.RemoveAt( ind );
            if( dest )
                et.gameObject.DestroyImmediateSafe();
            OrderElements();
            UpdateActivation(true);
            UpdateSlider();
        }

        /// <summary>
        /// Both ends are clamped into range and included; for example (2, 99) on 5 elements removes
        /// indices 2..4. A start after the end removes nothing.
        /// </summary>
        public void RemoveElements( int start, int end )
        {
            if( elements == null || elements.Count == 0 )
                return;
            int s = Mathf.Clamp( start, 0, elements.Count - 1 );
            int e = Mathf.Clamp( end, 0, elements.Count - 1 );
            scrooling = false;
            // Walking backwards keeps the indices still to be removed valid after each RemoveAt.
            for( int i = e; i >= s; i-- ) {
                elements[ i ].gameObject.DestroyImmediateSafe();
                elements.RemoveAt( i );
            }
            OrderElements();
            UpdateActivation(true);
            UpdateSlider();
        }
        /// <summary>
        /// Destroys every element; OrderElements then sets Current to -1, and that change refreshes
        /// the slider through the setter.
        /// </summary>
        public void Clear()
        {
            if( elements == null || elements.Count == 0 )
                return;
            scrooling = false;
            for( int i = elements.Count - 1; i >= 0; i-- ) {
                elements[ i ].gameObject.DestroyImmediateSafe();
            }
            elements.Clear();
            OrderElements();
        }

        /// <summary>
        /// Rebuilds positions from list order, clamps Current into range and snaps the mover to it
        /// with MoveTo; an empty list sets Current to -1 instead.
        /// </summary>
        public void OrderElements()
        {
            if( !wasStarted) {
                Start();
            }

            if( elements == null || elements.Count == 0 ) {
                Current = -1;
                return;
            }

            Current = Mathf.Clamp( Current, 0, elements.Count - 1 );

            var me = transform as RectTransform;
            var rect = me.rect;
            // The step uses the current rect size, which is why element size changes call back
            // here. Example: orientation (1,0) and width 300 place the elements at x = 0, 300,
            // 600.
            var delta = new Vector3(
                rect.width * orientation.x,
                me.rect.height * orientation.y, 0 );

            var p = Vector3.zero;
            for( int i = 0; i < elements.Count; i++ ) {
                var t = elements[ i ];
                t.localPosition = p;
                p += delta;
            }
            MoveTo(Current);
        }
        
        /// <summary>
        /// Turns each element on or off from the mover's position; does nothing while the list is
        /// inactive in the hierarchy.
        /// </summary>
        void UpdateActivation( bool stop )
        {
            if( elements == null || elements.Count == 0)
                return;
            if (!gameObject.activeInHierarchy)
                return;

            var me = transform as RectTransform;
            
            var rect = me.rect;
            var delta = new Vector2(
                rect.width * orientation.x,
                me.rect.height * orientation.y );
            
            var pos = new Vector2( mover.transform.localPosition.x, mover.transform.localPosition.y );
            
            // Direction is ignored. Example: mover at (-600,0) with a step of (300,0) gives index
            // 2.
            int ind = Mathf.RoundToInt( pos.magnitude / delta.magnitude );

            for( int i = 0; i < elements.Count; i++ ) {
                // Both tests must pass: the element is within parameter_activation of that index
                // and its rect overlaps this rect.
                bool isActive = Mathf.Abs( ind - i ) <= parameter_activation && RectsHasIntersection(me, elements[i]);
                elements[ i ].gameObject.SetActiveSafe( isActive, true );
            }
        }
        

        /// <summary>
        /// Tests whether b's rect, converted into a's local space, overlaps a's rect.
        /// </summary>
        public static bool RectsHasIntersection( RectTransform a, RectTransform b )
        {
            var arr = new Vector3[ 4 ];
            b.GetWorldCorners( arr );
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right; each corner
            // is moved into a's local space.
            for( int i = 0; i < 4; ++i )
                arr[ i ] = a.InverseTransformPoint( arr[ i ] );
            // Built from the bottom-left corner, with width measured to the bottom-right corner
            // and height to the top-left corner.
            var bRect = new Rect( arr[ 0 ].x, arr[ 0 ].y, arr[ 3 ].x - arr[ 0 ].x, arr[ 1 ].y - arr[ 0 ].y );
            // allowInverse true lets a rect with negative width or height still overlap correctly.
            return a.rect.Overlaps( bRect, true );
        }
        
        public void MoveNext()
        {
            Move( 1 );
        }
        public void MovePrev()
        {
            Move( -1 );
        }
        public void Move( int delta )
        {
            MoveTo( Current + delta );
        }
        /// <summary>
        /// Jumps straight to an element with no animation, then refreshes activation and plays the
        /// scroll sound.
        /// </summary>
        public void MoveTo( int ind )
        {
            if( !wasStarted ) {
                Start();
            }
            if( elements.Count == 0 )
                return;
            
            Current = Mathf.Clamp(ind, 0, elements.Count - 1);
            var me = transform as RectTransform;

            if( mode == Mode.INT ) {
                // Since element i sits at i * delta, this mover position puts element Current at
                // minDelta + Current * tdelta, spreading the elements evenly from minDelta (first)
                // to maxDelta (last).
                Vector3 minDelta = mover_delta( -1 );
                Vector3 maxDelta = mover_delta( 1 );
                var rect = me.rect;
                var delta = new Vector3(
                    rect.width * orientation.x,
                    me.rect.height * orientation.y, 0 );

                // Example: 4 elements with minDelta -150 and maxDelta 150 give tdelta 100, so
                // index 2 lands at 50. With no extra_space both are zero and the mover is just
                // -delta * index.
                Vector3 tdelta = elements.Count > 1 ? (maxDelta - minDelta) / ( elements.Count - 1 ) : Vector3.zero;
                // With parameter_activation or fewer elements, the mover stays at index 0.
                var startInd = elements.Count > parameter_activation ? Current : 0;
                SetMoverPosition( minDelta - ( delta - tdelta ) * startInd );
            }

            // FLOAT aligns the target element's top and right edges with h/2 and w/2 of the view.
            if( mode == Mode.FLOAT ) {
                var t = elements[ Current ];
                float maxX = Mathf.Max( t.localPosition.x + t.rect.xMin, t.localPosition.x + t.rect.xMax );
                float maxY = Mathf.Max( t.localPosition.y + t.rect.yMin, t.localPosition.y + t.rect.yMax );
                float newY = -maxY + me.rect.height / 2;
                float newX = -maxX + me.rect.width / 2;
                SetMoverPosition( new Vector3(newX, newY, 0 ) );
            }

            UpdateActivation(true);
            // This stores the unclamped argument.
            scrool_last = ind;
            PlayScroolSound();
        }

        public void ScroolNext()
        {
            Scrool(1);
        }
        public void ScroolPrev()
        {
            Scrool(-1);
        }

        public void Scrool( int delta )
        {
            ScroolTo( Current + delta );
        }

        /// <summary>
        /// Starts an animated scroll to a clamped index, or retargets the one already running;
        /// Current is set to the target at once while LateUpdate moves the mover there over
        /// scroolTime.
        /// </summary>
        public void ScroolTo( int ind )
        {
            if( !wasStarted ) {
                Start();
            }
            if( elements.Count == 0 )
                return;

            int i = Mathf.Clamp( ind, 0, elements.Count - 1 );
            // With parameter_activation or fewer elements, the target is forced to 0.
            int j = elements.Count > parameter_activation ? i : 0;
            // Once the list is at the target, nothing happens.
            if( Current == i && elements.Count > parameter_activation )
                return;
            i = j;
            if( !scrooling ) {
                time = 0;
                scrool_start = Current;
                scrool_end = i;
                scrooling = true;
                scrooling_auto = false;
            }
            else {
                // Rescales time so the interpolated position does not jump. Example: start 0, end
                // 2, time 0.5, scroolTime 1 is at 1.0; a new end of 4 gives time 0.25, which is
                // still 1.0. Skipping the case i == scrool_start avoids dividing by zero.
                if( i != scrool_start)
                    time = ( scrool_end - scrool_start ) * time / ( i - scrool_start );
                scrool_end = i;
            }
            Current = i;
        }
        
        /// <summary>
        /// Advances a running ScroolTo animation; it is not run when there are parameter_activation
        /// or fewer elements.
        /// </summary>
        void LateUpdate()
        {
            if( elements == null || elements.Count <= parameter_activation )
                return;
            if( scrooling ) {
                // At scroolTime the animation stops with time held exactly at the end, so the last
                // frame lands on scrool_end.
                time += IgUtils.RealTimeStep();
                if( time >= scroolTime ) {
                    scrooling = false;
                    time = scroolTime;
                }
                var me = transform as RectTransform;
                Vector3 minDelta = mover_delta( -1 );
                Vector3 maxDelta = mover_delta( 1 );

				var rect = me.rect;
                var delta = new Vector3(
                    rect.width * orientation.x,
                    me.rect.height * orientation.y, 0 );

                // Fractional progress in elements. Example: start 1, end 3, time 0.25 of a
                // scroolTime of 1 gives dt 0.5, so the mover sits at index 1.5.
                float dt = (float)( scrool_end - scrool_start ) * time / scroolTime;
                if( (int)dt != scrool_last ) {
                    scrool_last = (int)dt;
                    PlayScroolSound();
                }

                Vector3 tdelta = elements.Count > 1 ? (maxDelta - minDelta) / ( elements.Count - 1 ) : Vector3.zero;
                // Uses the same formula as MoveTo with a fractional index, so the scroll is linear
                // and ends where MoveTo(scrool_end) would put the mover.
                SetMoverPosition( minDelta - ( delta - tdelta ) * (scrool_start + dt) );
                
				UpdateActivation(!scrooling);
            }
            
        }
        /// <summary>
        /// Each component is cut toward zero; for example -12.7 becomes -12.
        /// </summary>
        void SetMoverPosition(Vector3 pos)
        {
			mover.transform.localPosition = new Vector3 ((int)pos.x, (int)pos.y, (int)pos.z);
        }

        void PlayScroolSound()
        {
            if( scrooling_auto )
                return;
            // No sound before the first OnEnable, or on the enable frame and the two frames after
            // it. Enabled on frame 100 means silent through frame 102, and sound from frame 103.
            if( _lastFrame == -1 || _lastFrame + 2 >= Time.frameCount )
                return;
            if( IgGUIManager.isInstantiated )
                IgGUIManager.i.PlaySoundClick( scroolSound, false );
        }

        /// <summary>
        /// Length of a ScroolTo animation, in the units added to time by IgUtils.RealTimeStep.
        /// </summary>
        [ SerializeField, Range( 0.3f, 10f ) ]
        float scroolTime = 1f;
        /// <summary>
        /// An animation cut short by disabling is finished at once by snapping to its target; the
        /// auto-scroll coroutine is stopped too.
        /// </summary>
        void OnDisable()
        {
            if( scrooling ) {
                scrooling = false;
                MoveTo( Current );
            }
            StopAllCoroutines();
            scrooling_auto = false;
        }

        void OnEnable()
        {
            _lastFrame = Time.frameCount;
            // Unity calls OnEnable before Start, so on first enable this also runs the lazy Start.
            OrderElements();
            UpdateActivation(true);
            // The coroutine is started again on every enable because OnDisable stops all
            // coroutines.
            if( auto_scrool )
                StartCoroutine( AutoScrool() );
        }


        void SetControl( SelectableControl _control )
        {
            if( _control == null )
                return;
            // Both pointer down and pointer up clear the drag delta, so each drag starts counting
            // from zero.
            _control.onPointerDown += StopScroolDelta;
            _control.onPointerUp += StopScroolDelta;
            _control.onDrag += OnDragControl;
            _control.OnMouseWheel += OnMouseWheel;
        }

        /// <summary>
        /// Scrolls on wheel input only while the slider is active; a zero delta is ignored.
        /// </summary>
        void OnMouseWheel( float f )
        {
            if( !activeSlider )
                return;
            if( Mathf.Approximately( f, 0f ) )
                return;
            if( mode == Mode.INT ) {
                var me = transform as RectTransform;
                // Only the sign matters: with orientation (1,0) or (0,-1), v is positive, so a
                // positive wheel value moves to the next element.
                float v = control_scrool_perc * control_scrool_perc * Vector2.Dot( new Vector2( me.rect.width, -me.rect.height ), orientation );
                if( f * v > 0 )
                    ScroolNext();
                else
                    ScroolPrev();
            }
            if( mode == Mode.FLOAT && slider != null ) {
                // Example: perc 0.25 and f 1 lower the slider by 0.25. The change is applied with
                // checkObj false because the slider is not selected.
                slider.value -= f * control_scrool_perc;
                OnChangeSliderImpl( slider.value, false );
            }
        }

        void StopScroolDelta( PointerEventData e )
        {
            control_scrool_delta = Vector2.zero;
        }

        /// <summary>
        /// In INT mode, drag distance along orientation is collected until it passes a threshold,
        /// which then triggers one step. In FLOAT mode, each drag delta moves the slider.
        /// </summary>
        void OnDragControl( PointerEventData e )
        {
            if( !activeSlider )
                return;
            if( mode == Mode.INT ) {
                control_scrool_delta += e.delta;
                var me = transform as RectTransform;
                float v = Vector2.Dot( control_scrool_delta, orientation );
                // Threshold example: perc 0.25, orientation (1,0) and width 400 give 25, so a
                // 30-unit drag against the orientation passes it and moves to the next element.
                float d = control_scrool_perc * control_scrool_perc * Vector2.Dot( new Vector2( me.rect.width, -me.rect.height ), orientation );
                if( Mathf.Abs( v ) > Mathf.Abs( d ) ) {
                    // Dragging against the orientation (opposite sign to d) moves to the next
                    // element, and dragging along it moves to the previous one; the collected
                    // delta then starts over.
                    if( v * d < 0 )
                        ScroolNext();
                    else
                        ScroolPrev();
                    control_scrool_delta = Vector2.zero;
                }
            }
            if( mode == Mode.FLOAT && slider != null ) {
                // Example: perc 0.25 and an 8-unit drag along the orientation raise the slider by
                // 0.5.
                slider.value += Vector2.Dot( orientation, e.delta) * control_scrool_perc * control_scrool_perc;
                OnChangeSliderImpl( slider.value, false );
            }
        }

        /// <summary>
        /// Each frame, when the list is idle and UserHasAction reports no action, starts a scroll
        /// to the next element, wrapping from the last back to 0; a new step begins as soon as the
        /// previous animation ends.
        /// </summary>
        IEnumerator AutoScrool()
        {
            while( true ) {
                if( elements == null || elements.Count == 0 || scrooling || EventSystemExtensions.UserHasAction() ) {
                    yield return null;
                    continue;
                }
                int c = Current + 1;
                if( c >= elements.Count )
                    c = 0;
                ScroolTo( c );
                // Set after ScroolTo, which clears it when it starts an animation, so automatic
                // steps play no scroll sound.
                scrooling_auto = true;
                
                yield return null;
            }
        }

    }
}
