/*
 * Checks a sparkle by name and adds or removes UISparkle delegates under a name; deregistering
 * takes the same name and delegate pair.
 */
using UnityEngine;

/// <summary>
/// interface for sparkle manager
/// </summary>
public interface ISparkleManager
{
    bool SparkleTest(string name);
    void RegisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate function);
    void DeregisterUISparkleDelegate(string name, UISparkle.OnUISparkleDelegate function);
}
