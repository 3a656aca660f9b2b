/*
 * Stores a single public text field on a component that also runs in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
public class TelbeRioUpgradeInfo : MonoBehaviour
{
    public string assetUrl =
        "https://assetstore.unity.com/packages/tools/level-design/telberio-pro-modular-fence-narrative-pack-spline-tool-350100";
}
