/*
 * Read-only view of one service group: its id, three image URIs, language id and sort order.
 */
using System;

namespace Interfaces.ServiceGroup
{
    public interface IGroupItem
    {
        int ID { get; }
        Uri ImagePath { get; }
        Uri ActiveImagePath { get; }
        Uri RightImagePath { get; }
        int LanguageID { get; }
        int SortOrder { get; }
    }
}
