/*
 * Exposes taskbar pinning for the current app as a Windows Runtime class. TaskbarMgr declares
 * static members whose shape is set by ITaskbarMgrStatic, and TaskbarPinningStatics supplies
 * matching bodies that forward each call to the system TaskbarManager. No state is kept between
 * calls, because each member fetches the default manager again.
 */
namespace IXVEVO.SupportAssistant.Pure
{
    using global::System;
    using global::System.Collections.Generic;
    using Windows.Foundation.Metadata;

    /// <summary>
    /// Agile marshaling together with ThreadingModel.Both lets the class be called from any
    /// apartment.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.ThreadingAttribute(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(Pure.ITaskbarMgrStatic), 16777216u)]
    public sealed class TaskbarMgr : Pure.ITaskbarMgrClass, Windows.Foundation.IStringable
    {
        public extern static bool IsPinningAllowed
        {
            get;
        }
        public extern static Windows.Foundation.IAsyncOperation<bool> IsCurrentAppPinnedAsync();

        public extern static Windows.Foundation.IAsyncOperation<bool> RequestPinCurrentAppAsync();
        // Explicit interface implementation for interface Windows.Foundation.IStringable
        extern string Windows.Foundation.IStringable.ToString();
    }

 

    /// <summary>
    /// ExclusiveTo ties this interface to TaskbarMgr, so it describes only that class's statics and
    /// no other type may implement it.
    /// </summary>
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(Pure.TaskbarMgr))]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.GuidAttribute(2276399944u, (ushort)43895, (ushort)23843, (byte)74, (byte)125, (byte)164, (byte)13, (byte)230, (byte)137, (byte)170, (byte)26)]
    internal interface ITaskbarMgrStatic
    {
        bool IsPinningAllowed { get; }

        Windows.Foundation.IAsyncOperation<bool> IsCurrentAppPinnedAsync();

        Windows.Foundation.IAsyncOperation<bool> RequestPinCurrentAppAsync();
    }

    

    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute(Windows.Foundation.Metadata.MarshalingType.Agile)]
    [Windows.Foundation.Metadata.ThreadingAttribute(Windows.Foundation.Metadata.ThreadingModel.Both)]
    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(Pure.ITaskbarMgrStatic), 16777216u)]
    internal static class TaskbarPinningStatics
    {
        public static bool IsPinningAllowed
        {
            get
            {
                // IsSupported is checked first, and the short-circuiting && returns false without
                // reading IsPinningAllowed when the manager is unsupported; GetDefault is called
                // once for each operand.
                return global::Windows.UI.Shell.TaskbarManager.GetDefault().IsSupported && global::Windows.UI.Shell.TaskbarManager.GetDefault().IsPinningAllowed;
            }
        }

        public static Windows.Foundation.IAsyncOperation<bool> IsCurrentAppPinnedAsync()
        {
            // The operation is returned without awaiting it, so the caller must await it and
            // handle any failure.
            return global::Windows.UI.Shell.TaskbarManager.GetDefault().IsCurrentAppPinnedAsync();
        }

        public static Windows.Foundation.IAsyncOperation<bool> RequestPinCurrentAppAsync()
        {
            // This is the same pass-through, so completion and the result come straight from the
            // system call.
            return global::Windows.UI.Shell.TaskbarManager.GetDefault().RequestPinCurrentAppAsync();
        }
    }
}
