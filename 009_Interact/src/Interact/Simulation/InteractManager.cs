// InteractManager is the name most callers use for InteractPhysicsManager: one class, two names.
global using InteractManager = Interact.Simulation.InteractPhysicsManager;
