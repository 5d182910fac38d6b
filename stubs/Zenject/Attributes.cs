// Replaces Zenject's InjectAttribute and its lifecycle interfaces (IInitializable, ITickable, IInstaller).
using System;

namespace Zenject
{
    /// <summary>Marks a field, property, method or constructor that the container fills or calls.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }

    /// <summary>Initialize is called once, at the scene context's Start.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Tick is called every frame, at the scene context's Update.</summary>
    public interface ITickable
    {
        void Tick();
    }

    public interface IInstaller
    {
        void InstallBindings();
    }
}
