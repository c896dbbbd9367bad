/*
 * Builds one AutoMapper instance from the mapping configuration found in the OCService assembly
 * and exposes it through Mapper.
 */
using AutoMapper;

namespace OCService.Services.Mapper
{
    internal class MapperSvc : IMapperSvc
    {
        public AutoMapper.Mapper Mapper { get; }

        public MapperSvc()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddMaps("OCService");
            });
            Mapper = new AutoMapper.Mapper(config);
        }
    }
}
