/*
 * Enumerates four message kinds, Show, Info, Warning and Error, valued 0 to 3 in order.
 */
using OctoIsBusyApp.Core;
using System.Windows;

namespace OctoIsBusyApp.View
{
    public enum MessageType
    {
        Show,
        Info,
        Warning,
        Error
    }
}
