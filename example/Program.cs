// Usage: dotnet run --project example -- <base url> <username> <password>
using ValbeLio.License.Client;
using ValbeLio.License.Contracts.Options;
using ValbeLio.License.Contracts.Request;

// args[0], args[1] and args[2] are read directly, so fewer than three arguments throws
// IndexOutOfRangeException.
var client = new ValbeLioLicenseClient(new ValbeLioLicenseOption { BaseUrl = args[0], Username = args[1], Password = args[2] });

// Result is the payload property of the awaited ResultObject, not Task.Result.
var user = (await client.GetUserAsync()).Result;
Console.WriteLine($"User: {user.Id} {user.Username}");
var licences = (await client.GetLicencesAsync()).Result;
foreach (var licence in licences)
{
    Console.WriteLine($"Licence: {licence.Id} {licence.Name}");
}

foreach (var session in (await client.GetActiveSessionsAsync()).Result)
{
    Console.WriteLine($"Active session: {session.Id}, until {session.Expiration:u}");
}

// Stopping here avoids indexing licences[0] on an empty list; return ends the top-level program.
if (licences.Count == 0)
{
    Console.WriteLine("No licence to use.");
    return;
}

// The first listed licence is used, and only the outcome fields are printed, not the returned
// token.
var use = await client.UseLicenceAsync(new UseLicenceRequest { LicenseId = licences[0].Id });
Console.WriteLine($"Use licence {licences[0].Id}: {use.ResultStatus}, {use.HttpStatusCode}, {use.ErrorMessage}");
