/*
 * Registers GeoServiceStub, PlatformInfoStub, CopyPasteServiceStub and an empty sign-in service in
 * an AppScope under their interfaces. It then resolves each through Get, prints what they report
 * and disposes the scope. Afterwards it round-trips a LocalNotificationRequest through
 * NotificationDataMapper's JSON Encode and Decode. Last, it prints the ISBN13 that ParseAny builds
 * from a ten-digit string.
 */
using Services;
using Utils;

// An app on a platform that lacks these services registers the library's own stand-ins.
var scope = new AppScope("example");
// RegisterInstance hands over an object built here, while RegisterType lets the scope construct
// the type when it is first needed.
scope.RegisterInstance(new GeoServiceStub(GeoServiceStub.Minsk)).AsInterface<IGeoService>();
scope.RegisterType<PlatformInfoStub>().AsInterface<IPlatformInfo>();
scope.RegisterType<CopyPasteServiceStub>().AsInterface<ICopyPasteService>();
scope.RegisterType<EmptyAppleSignInService>().AsInterface<IAppleSignInService>();

var location = await scope.Get<IGeoService>().GetCurrentLocationAsync();
Console.WriteLine($"Current location: {location}");
var clipboard = scope.Get<ICopyPasteService>();
clipboard.Text = "copied";
Console.WriteLine($"Clipboard: {clipboard.Text}, system name: '{scope.Get<IPlatformInfo>().GetSystemName()}', " +
    $"Apple sign-in available: {scope.Get<IAppleSignInService>().IsAvailable}");
scope.Dispose();

var request = new LocalNotificationRequest("id_1", "Title", "Body", new DateTimeOffset(2026, 12, 13, 9, 0, 0, TimeSpan.Zero),
    ("screen", "news"));
var json = NotificationDataMapper.Encode(request);
Console.WriteLine($"JSON: {json}");
Console.WriteLine($"Decoded: {NotificationDataMapper.Decode<LocalNotificationRequest>(json)}");

// The ten-digit input becomes 9780306406157: prefix 978, the first nine digits, and a recomputed
// check digit.
Console.WriteLine($"ISBN13.ParseAny(\"0306406152\"): {ISBN13.ParseAny("0306406152")}");
