/*
 * Looks up images, sort order and uid by group id. It is initialised through IInitializable and
 * can be reloaded.
 */
using System;
using Garvifen.BusinessObjects.Enums;

namespace Interfaces.ServiceGroup
{
    public interface IGroupDictionary : IInitializable
    {
        Uri GetImage(int groupId);
        Uri GetActiveImage(int groupId);
        Uri GetRightImage(int groupId);
        int GetSortOrder(int groupId);
        int GetUid(int groupId);

        void Reload();
    }
}
