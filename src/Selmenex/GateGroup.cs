/*
 * Forwards open, close, instant open and close, and toggle calls to every Gate found under this
 * object at Awake; gates added later aren't included. Toggle flips each gate by its own state, so
 * mixed gates stay mixed. A busy gate ignores Open and Close.
 */
using UnityEngine;

namespace Selmenex
{
    public class GateGroup : MonoBehaviour
    {
        Gate[] _gates;

        public void Awake()
        {
            _gates = GetComponentsInChildren<Gate>();
        }

        public void Open()
        {
            foreach (Gate g in _gates)
            {
                g.Open();
            }
        }

        public void Close()
        {
            foreach (Gate g in _gates)
            {
                g.Close();
            }
        }

        public void HardOpen()
        {
            foreach (Gate g in _gates)
            {
                g.HardOpen();
            }
        }

        public void HardClose()
        {
            foreach (Gate g in _gates)
            {
                g.HardClose();
            }
        }

        public void Toggle()
        {
            foreach(Gate g in _gates)
            {
                if (g.isOpen)
                {
                    g.Close();
                }
                else
                {
                    g.Open();
                }
            }
        }
    }
}
