/*
 * Group lookups by ID: the groupmates of one user, or the members of one group.
 */
using System.Collections.Generic;

namespace ESPlus.Application.Group.Server
{
    public interface IGroupManager
    {
        List<string> GetGroupmates(string userID);
        List<string> GetGroupMembers(string groupID);
    }
}
