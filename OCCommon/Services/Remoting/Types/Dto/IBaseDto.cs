/*
 * Common contract giving every DTO a nullable Guid identifier.
 */
using System;

namespace OCCommon.Services.Remoting.Types.Dto
{
    public interface IBaseDto
    {
        Guid? Id { get; }
    }
}
