using AutoMapper;

namespace OCService.Services.Mapper
{
    public interface IMapperSvc
    {
        /// <summary>
        /// Here a bare Mapper resolves to this namespace, not the AutoMapper class.
        /// </summary>
        global::AutoMapper.Mapper Mapper { get; } // need to fully qualifier due to namespace
    }
}
