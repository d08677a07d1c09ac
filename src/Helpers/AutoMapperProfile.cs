/*
 * Registers the AutoMapper conversions between API models and entities. Many pairs map only from
 * model to entity, so incoming request data can be turned into entities; beacon locals, locals and
 * the four Train types map in both directions.
 */
namespace RTLS.Api.Helpers
{
    using AutoMapper;
    using RTLS.Api.Entities;
    using RTLS.Api.Models;
    using RTLS.Api.Models.Users;

    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<UserModel, User>();
            CreateMap<RegisterModel, User>();
            CreateMap<UpdateModel, User>();

            CreateMap<BeaconModel, Beacon>();

            CreateMap<BeaconLocalModel, BeaconLocal>();
            CreateMap<BeaconLocal, BeaconLocalModel>();

            // BeaconLastLocal and BeaconLocal have the same member names, so these two maps copy
            // every field by name in either direction between the last-known and the historical
            // record.
            CreateMap<BeaconLastLocal, BeaconLocal>();
            CreateMap<BeaconLocal, BeaconLastLocal>();

            CreateMap<BeaconGroupModel, BeaconGroup>();
            CreateMap<BeaconGroupLocalAccessLevelModel, BeaconGroupLocalAccessLevel>();
            CreateMap<BeaconBeaconGroupModel, BeaconBeaconGroup>();

            CreateMap<AccessLevelModel, AccessLevel>();

            CreateMap<GatewayModel, Gateway>();
            CreateMap<LocalModel, Local>();
            CreateMap<Local, LocalModel>();


            CreateMap<FileStorageModel, FileStorage>();


            CreateMap<Train, TrainModel>();
            CreateMap<TrainModel, Train>();

            CreateMap<TrainBeaconLocalModel, TrainBeaconLocal>();
            CreateMap<TrainBeaconLocal, TrainBeaconLocalModel>();

            CreateMap<TrainGatewaySortedModel, TrainGatewaySorted>();
            CreateMap<TrainGatewaySorted, TrainGatewaySortedModel>();

            CreateMap<TrainLocalMapIndexModel, TrainLocalMapIndex>();
            CreateMap<TrainLocalMapIndex, TrainLocalMapIndexModel>();

        }
    }
}
