/*
 * Shows the configured dialog through the UI manager when ShowDialog is called, for example from
 * an event.
 */
using UnityEngine;
using UI = Selmenex.UI;

namespace Selmenex
{
    public class DialogHelper : MonoBehaviour
    {
        public UI.DialogConfig config;

        public void ShowDialog()
        {
            UI.UIManager.ShowDialog(config);
        }
    }
}
