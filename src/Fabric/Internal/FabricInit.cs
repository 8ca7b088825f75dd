/*
 * Empty MonoBehaviour with no members of its own, only Unity's inherited behaviour.
 */
using UnityEngine;

namespace Fabric.Internal
{
    public class FabricInit : MonoBehaviour
    {
    }
}
