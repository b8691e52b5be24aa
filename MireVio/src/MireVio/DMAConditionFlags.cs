/*
 * Declares combinable bit flags for two conditions, with None meaning neither applies.
 */
using MireVio.DualMonitorApplication;
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace MireVio
{
    [Serializable, Flags]
    public enum DMAConditionFlags
    {
        None = 0,
        BuildOnly = 1,
        SingleSceneEditorOnly = 2,
    }
}
