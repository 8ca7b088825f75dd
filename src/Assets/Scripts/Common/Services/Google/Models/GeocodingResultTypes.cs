/*
 * Each member's name is the exact JSON string, lowercase with underscores, so an added type must
 * keep that spelling.
 */
namespace Assets.Scripts.Common.Services.Google.Models
{
    /// <summary>
    /// The place types the Geocoding and Places APIs return, by their JSON names.
    /// </summary>
    public enum GeocodingResultTypes
    {
        /// <summary>
        /// Members number from 0 in declaration order, so inserting one shifts the numbers of all
        /// that follow.
        /// </summary>
        street_address, route, intersection, political, country,
        administrative_area_level_1, administrative_area_level_2, administrative_area_level_3,
        administrative_area_level_4, administrative_area_level_5, administrative_area_level_6,
        administrative_area_level_7, colloquial_area, locality, sublocality,
        sublocality_level_1, sublocality_level_2, sublocality_level_3, sublocality_level_4, sublocality_level_5,
        neighborhood, premise, subpremise, plus_code, postal_code, postal_code_prefix, postal_code_suffix,
        postal_town, natural_feature, airport, park, point_of_interest, establishment, geocode,
        floor, room, street_number, bus_station, train_station, transit_station, archipelago, continent,
        establishment_poi, landmark, town_square, cities, regions
    }
}
