using UnityEngine;
using System;

/// <summary>
/// unified interface for storing the parent object of a component
/// within the generic mixin (i.e. parent skier or campaignMap like
/// mixin in UIParentMixin, but we can extend this to Characters
/// and other Prefabs as well)
/// </summary>
public interface IRegisteredComponent
{
    /// <summary>
    /// Registers class type so that we can reference itself in its parent class
    /// </summary>
    Type GetRegisteredComponentBaseClassType();
}
