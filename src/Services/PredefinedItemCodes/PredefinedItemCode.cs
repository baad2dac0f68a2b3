/*
 * Holds one predefined marking code with its optional canned response, and derives from it the
 * first cis and gtin and the JSON body that its type calls for.
 */
using App.Controllers.Api;

namespace App.Services.PredefinedItemCodes;

public record PredefinedItemCode(
    int Id,
    PredefinedItemCodeType Type,
    string Name, 
    string CodeBase64,
    string ImageName,
    CodesResponse? Response)
{
    /// <summary>
    /// Both properties take the first code across all response entries, skipping null code lists;
    /// they are null when Response is absent or no code exists.
    /// </summary>
    public string? Cis => Response?.codesResponse.SelectMany(x => x.codes ?? []).Select(x => x.cis).FirstOrDefault();
    public string? Gtin => Response?.codesResponse.SelectMany(x => x.codes ?? []).Select(x => x.gtin).FirstOrDefault();
    
    /// <summary>
    /// Online without a response and Timeout both give an empty string; any other enum value
    /// throws.
    /// </summary>
    public string GetJson() =>
        Type switch
        {
            PredefinedItemCodeType.Online => Response != null ? AppJsonSerializer.JsonSerialize(Response) ?? "" : "",
            PredefinedItemCodeType.OnlineEmergency => AppJsonSerializer.JsonSerialize(ErrorResponse.Emergency()),
            PredefinedItemCodeType.PiotUnavailable => AppJsonSerializer.JsonSerialize(ErrorResponse.PiotUnavailable()),
            PredefinedItemCodeType.Timeout => "",
            _ => throw new ArgumentOutOfRangeException()
        };
}
