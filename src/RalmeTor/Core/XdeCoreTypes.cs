using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Lifecycle of the server simulation as XsmSceneManager and XdeScene report it.
    /// </summary>
    public enum SIMULATION_STATE
    {
        INACTIVE, LOADING, ACTIVE, FAILED, UNKNOWN,
    }

    /// <summary>
    /// State of an input recorder (XdeInputReplay, XdeRemoteInputReplay).
    /// </summary>
    public enum RecordState
    {
        Idle, Recording, Playing,
    }

    /// <summary>
    /// Mode of a recorder (XdeScene imports its names); no name of it is used yet.
    /// </summary>
    public enum RecorderPlayerMode
    {
    }

    /// <summary>
    /// Reduction of a joint as the kinematic graph analysis (XdeAutoReduction) classifies it;
    /// NOT_SUPPORTED means unclassified, so the joint's own ReductionMode holds.
    /// </summary>
    public enum ReductionStatus
    {
        NOT_SUPPORTED, REDUCED, NOT_REDUCED,
    }

    /// <summary>
    /// A behaviour whose start values can be taken from a saved server state.
    /// </summary>
    public interface IXdeStateLoader
    {
        bool ApplyState(object o, bool apply_velocity);
        int ApplySerializedState(byte[] src, int offset, bool apply_velocity);
    }

    /// <summary>
    /// A behaviour that saves a Unity-side state of its own beside the server state.
    /// </summary>
    public interface IXdeStateSaver
    {
        byte[] SaveState();
        int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity);
    }

    /// <summary>
    /// A behaviour that can be built outside play mode, on a temporary server connection.
    /// </summary>
    public interface IXdeEditorBehaviour
    {
        IUnityEditorComponent GetComponentForResolve();
        xde.client.IClientComponent GetClientComponentForResolve();
    }

    /// <summary>
    /// Tells whether this client may act on the object (XdeIdentity: its owner only).
    /// </summary>
    public interface IXdePermissionFilter
    {
        bool HasPermission();
    }

    /// <summary>
    /// A behaviour that asks the IXdePermissionFilter of its object before acting.
    /// </summary>
    public interface IXdePermissionUser
    {
        bool CheckPermission();
        void UpdatePermission();
    }

    /// <summary>
    /// A checker of scene conformity for one module (CoreChecker, EFlexibleChecker...): its
    /// options, and the check, which also fixes the issues found unless dryrun.
    /// </summary>
    public interface ISceneChecker
    {
        string ModuleName { get; }
        System.Collections.Generic.Dictionary<int, string> GetOptions();
        bool GetOption(int index);
        void SetOption(int index, bool value);
        void CheckScene(bool dryrun, System.Collections.Generic.List<Issue> issues, System.Collections.Generic.List<UnityEngine.Component> modifiedComponents);
    }
}
