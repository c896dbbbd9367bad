/*
 * Gives every entity a read-only identifier that may be null.
 */
using System;

namespace OCService.Services.DataStore.Types.Entities
{
    public interface IBaseEntity
    {
        Guid? Id { get; }
    }
}
