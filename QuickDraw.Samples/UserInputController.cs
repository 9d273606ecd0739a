/*
 * Holds an inspector reference to a DemoBase and has no behaviour.
 */
using UnityEngine;

namespace QuickDraw.Samples
{
    internal class UserInputController : MonoBehaviour
    {
        public DemoBase demoBase;
    }
}
