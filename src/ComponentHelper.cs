using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Adds a component by its class name, as behaviours are named in saved games.
/// </summary>
public static class ComponentHelper
{
    /// <summary>
    /// Finds the component class of that name (or full name) in the loaded assemblies and adds it to
    /// the object; null when there is no such component class.
    /// </summary>
    public static Component AddComponent(GameObject go, string className)
    {
        Type type = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(assembly => assembly.GetTypes())
            .FirstOrDefault(t => (t.FullName == className || t.Name == className) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);

        return type == null ? null : go.AddComponent(type);
    }
}
