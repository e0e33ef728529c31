/*
 * Connects .NET delegates to a COM connection point found through the container given to the
 * constructor. The first add calls Init, which looks up the connection point and creates the
 * helper list. Each add then advises one new sink helper that carries the delegate and its cookie.
 * Each remove unadvises the first helper whose delegate matches, and releases the connection point
 * when that helper was the last one. Every add and remove holds a Monitor lock on this instance.
 */
using System;
using System.Threading;

namespace AXECR98Lib
{
// Event provider class.
internal sealed partial class _IAxECRClass98Events_EventProvider: _IAxECRClass98Events_Event, IDisposable {
    /// <summary>
    /// Set only by the constructor and read only by Init, so it must be an
    /// IConnectionPointContainer before any add runs.
    /// </summary>
    private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
    /// <summary>
    /// Holds one sink helper per active subscription; it is null before the first add and again
    /// after the last removal.
    /// </summary>
    private System.Collections.ArrayList m_aEventSinkHelpers;
    /// <summary>
    /// A null value makes the next add call Init, so the lookup happens again after a full release.
    /// </summary>
    private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

    /// <summary>
    /// Called only from add methods while the lock is held. It always starts with a new, empty
    /// helper list.
    /// </summary>
    private void Init() {
        System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;
        System.Guid _IAxECRClass98Events_Guid = new System.Guid(0xefa160aeu, 0x6ebb, 0x11d8, 0x8e, 0xd8, 0xb8, 0x7a, 0x66, 0xfc, 0x10, 0x3a);
        m_ConnectionPointContainer.FindConnectionPoint(ref _IAxECRClass98Events_Guid, out pConnectionPoint);
        m_ConnectionPoint = pConnectionPoint;
        m_aEventSinkHelpers = new System.Collections.ArrayList();
    }

    // Methods of the _IAxECRClass98Events_Event interface.
    public void add_OnTrxComplete(AXECR98Lib._IAxECRClass98Events_OnTrxCompleteEventHandler eventDelegate) {
        Monitor.Enter(this);
        try {
            if(m_ConnectionPoint == null) Init();

            AXECR98Lib._IAxECRClass98Events_SinkHelper _IAxECRClass98Events_SinkHelper = new AXECR98Lib._IAxECRClass98Events_SinkHelper();

            int dwCookie;
            // Advise runs before the delegate is stored, so an event reaching the helper in
            // between finds a null delegate and is skipped.
            m_ConnectionPoint.Advise(_IAxECRClass98Events_SinkHelper, out dwCookie);
            _IAxECRClass98Events_SinkHelper.m_dwCookie = dwCookie;
            _IAxECRClass98Events_SinkHelper.m_OnTrxCompleteDelegate = eventDelegate;
            // If Advise throws, the helper is never added and the finally still releases the lock.
            m_aEventSinkHelpers.Add(_IAxECRClass98Events_SinkHelper);
        } finally {
            Monitor.Exit(this);
        }
    }

    public void remove_OnTrxComplete(AXECR98Lib._IAxECRClass98Events_OnTrxCompleteEventHandler eventDelegate) {
        Monitor.Enter(this);
        try {
            if(m_aEventSinkHelpers != null) {
                int count = m_aEventSinkHelpers.Count;
                // Count is read before RemoveAt, but the loop breaks right after one removal, so
                // the stale bound is never used again.
                for(int i1 = 0; i1 < count; i1++) {
                    AXECR98Lib._IAxECRClass98Events_SinkHelper _IAxECRClass98Events_SinkHelper = (AXECR98Lib._IAxECRClass98Events_SinkHelper) m_aEventSinkHelpers[i1];
                    // Only the first equal delegate is removed, so a delegate added twice needs
                    // two removes.
                    if(_IAxECRClass98Events_SinkHelper.m_OnTrxCompleteDelegate != null && _IAxECRClass98Events_SinkHelper.m_OnTrxCompleteDelegate.Equals(eventDelegate)) {
                        m_aEventSinkHelpers.RemoveAt(i1);
                        m_ConnectionPoint.Unadvise(_IAxECRClass98Events_SinkHelper.m_dwCookie);
                        // Count is the size before removal, so with one subscription count is 1
                        // and everything is released, while with two it is 2 and nothing is
                        // released.
                        if (count <= 1) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break; // break out of for
                    }
                }
            }
        } finally {
            Monitor.Exit(this);
        }
    }

    public void add_OnMsgReceived(AXECR98Lib._IAxECRClass98Events_OnMsgReceivedEventHandler eventDelegate) {
        Monitor.Enter(this);
        try {
            if(m_ConnectionPoint == null) Init();

            AXECR98Lib._IAxECRClass98Events_SinkHelper _IAxECRClass98Events_SinkHelper = new AXECR98Lib._IAxECRClass98Events_SinkHelper();

            int dwCookie;
            m_ConnectionPoint.Advise(_IAxECRClass98Events_SinkHelper, out dwCookie);
            _IAxECRClass98Events_SinkHelper.m_dwCookie = dwCookie;
            _IAxECRClass98Events_SinkHelper.m_OnMsgReceivedDelegate = eventDelegate;
            m_aEventSinkHelpers.Add(_IAxECRClass98Events_SinkHelper);
        } finally {
            Monitor.Exit(this);
        }
    }

    public void remove_OnMsgReceived(AXECR98Lib._IAxECRClass98Events_OnMsgReceivedEventHandler eventDelegate) {
        Monitor.Enter(this);
        try {
            if(m_aEventSinkHelpers != null) {
                int count = m_aEventSinkHelpers.Count;
                for(int i1 = 0; i1 < count; i1++) {
                    AXECR98Lib._IAxECRClass98Events_SinkHelper _IAxECRClass98Events_SinkHelper = (AXECR98Lib._IAxECRClass98Events_SinkHelper) m_aEventSinkHelpers[i1];
                    // Same steps as remove_OnTrxComplete, but it matches helpers on the
                    // OnMsgReceived delegate, so the two event kinds share one list and one
                    // release point.
                    if(_IAxECRClass98Events_SinkHelper.m_OnMsgReceivedDelegate != null && _IAxECRClass98Events_SinkHelper.m_OnMsgReceivedDelegate.Equals(eventDelegate)) {
                        m_aEventSinkHelpers.RemoveAt(i1);
                        m_ConnectionPoint.Unadvise(_IAxECRClass98Events_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break; // break out of for
                    }
                }
            }
        } finally {
            Monitor.Exit(this);
        }
    }

    public _IAxECRClass98Events_EventProvider(object aContainer) {
        // The cast throws InvalidCastException for any object that does not implement the
        // container interface; no lookup happens here.
        m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) aContainer;
    }

    public void Dispose() {
        // Runs this instance's Finalize through reflection, then suppresses finalization so the
        // collector does not run it again.
        typeof(_IAxECRClass98Events_EventProvider).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
        GC.SuppressFinalize(this);
    }
}
}
