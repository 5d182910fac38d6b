/*
 * Keeps at most one navigation action map enabled at a time, out of the maps whose names are
 * listed as strategies, and ties the whole input asset to the simulation state. When the
 * simulation turns INACTIVE and the permission check passes, the index resets to the first
 * strategy, the asset is enabled and only that strategy's map stays on. When the simulation turns
 * ACTIVE, the asset is disabled. CycleNavigation moves to the next strategy, re-applies the single
 * enabled map and raises OnNavigationChanged, which TeleportController uses to switch its arc off.
 * DisableNavigation latches a flag that makes further cycling a no-op.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;

namespace Interact.Immersion.Navigation
{

public class NavigationController: Interact.XdeExtension.XdePermissionUser
{
    [SerializeField] 
    InputActionAsset m_navigationInputs;

    [SerializeField] 
    [Tooltip("Corresponds to the navigation inputs action maps names")]
    string[] m_navigationStrategies;

    /// <summary>
    /// Starts true and is only set to false, by DisableNavigation; once false, CycleNavigation does
    /// nothing.
    /// </summary>
    bool m_navigationEnabled = true;
    /// <summary>
    /// Index into m_navigationStrategies; the modulo in CycleNavigation keeps it in range, and an
    /// INACTIVE simulation state resets it to 0.
    /// </summary>
    int m_current;

    TeleportController m_teleportController;

    /// <summary>
    /// With an empty strategies array this throws, because index 0 does not exist.
    /// </summary>
    public string ActiveNavigationStrategy => m_navigationStrategies[m_current];

    public event Action OnNavigationChanged;

    protected override void Awake()
    {
        base.Awake();
        m_teleportController = GetComponentInChildren<TeleportController>();
        Interact.Simulation.InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
    }

    void OnSimulationStateChanged(SIMULATION_STATE p_state)
    {
        // If the permission check fails, the state change is ignored and the inputs keep whatever
        // state they had.
        if(!CheckPermission())
            return;
        if(p_state == SIMULATION_STATE.INACTIVE)
        {
            m_current = 0;
            m_navigationInputs.Enable();
            EnableOnlyCurrentStrategy();
        }
        else if (p_state == SIMULATION_STATE.ACTIVE)
            m_navigationInputs.Disable();
    }

    public void DisableNavigation()
    {
        if (!m_navigationEnabled)
        {
            return;
        }

        m_navigationEnabled = false;
        // Only maps named in the strategy list are turned off; other maps in the same asset keep
        // their state.
        foreach (var map in m_navigationInputs.actionMaps.Where(map => m_navigationStrategies.Contains(map.name)))
        {
            map.Disable();
        }
    }

    public void StopNavigation()
    {
        if (m_teleportController)
            m_teleportController.IsActive = false;
        // Disables the whole asset and leaves the index and flag unchanged, so the next INACTIVE
        // state change enables it again.
        m_navigationInputs.Disable();
    }

    public void CycleNavigation()
    {
        if (!m_navigationEnabled)
        {
            return;
        }

        // Wraps around: with three strategies, index 2 becomes (2 + 1) % 3 = 0. A zero-length
        // array makes the modulo throw.
        m_current = (m_current + 1) % m_navigationStrategies.Length;

        EnableOnlyCurrentStrategy();

        OnNavigationChanged?.Invoke();
    }

    void EnableOnlyCurrentStrategy()
    {
        foreach (var map in m_navigationInputs.actionMaps)
        {
            // Maps that are not strategies are left as they are.
            if (!m_navigationStrategies.Contains(map.name))
            {
                continue;
            }

            if (map.name == m_navigationStrategies[m_current])
            {
                map.Enable();
            }
            else
            {
                map.Disable();
            }
        }
    }
}

}
