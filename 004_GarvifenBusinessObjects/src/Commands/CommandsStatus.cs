/*
 * Bit flags for failed update steps that combine with OR, e.g. UpdateSoftwareError |
 * UpdateTerminalPropertysError is 0x42. AllSuccessful is 0, so HasFlag(AllSuccessful) is true for
 * every value.
 */
using System;

namespace Garvifen.BusinessObjects.Commands
{
    [Flags]
    public enum CommandsStatus
    {
        AllSuccessful = 0x0,
        UpdateSoftwareError = 0x2,
        UpdateServicesError = 0x10,
        UpdateUsersError = 0x20,
        UpdateTerminalPropertysError = 0x40,
        UpdatePlaylistError = 0x80,
        UpdateLanguagesError = 0x1000
    }
}
