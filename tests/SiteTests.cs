// Talks HTTP to the site that `./run.sh test` started, and reads the mails that it sent from the Maildir of the SMTP stand-in.
using System.Diagnostics;
using System.Net;
using Xunit;

namespace NorneTro.Tests;

public class SiteTests
{
    /// <summary>
    /// One client serves every test, and relative paths resolve against this base address, so ""
    /// requests the home page.
    /// </summary>
    static readonly HttpClient Site = new() { BaseAddress = new Uri("http://localhost:8080/"), Timeout = TimeSpan.FromMinutes(2) };

    // Posts a form with the captcha code of a new image, as a person reads it (here tesseract), unless the form has one.
    static async Task<HttpResponseMessage> Post(string path, Dictionary<string, string> form)
    {
        // A form that already holds a CaptchaCode key, even an empty one, is posted as it stands,
        // which lets the captcha test send a wrong or reused code.
        if (!form.ContainsKey("CaptchaCode")) form["CaptchaCode"] = await CaptchaCode();
        return await Site.PostAsync(path, new FormUrlEncodedContent(form));
    }

    static async Task<string> CaptchaCode()
    {
        var image = Path.GetTempFileName();
        // Fetching the image makes the site keep a new code in the session; HttpClient's default
        // handler keeps cookies, so the session cookie carries that code to the next post.
        await File.WriteAllBytesAsync(image, await Site.GetByteArrayAsync("Captcha"));
        // "-" sends the recognised text to standard output, and --psm 7 makes tesseract read the
        // image as a single line of text.
        using var ocr = Process.Start(new ProcessStartInfo("tesseract", $"{image} - --psm 7") { RedirectStandardOutput = true })!;
        var text = await ocr.StandardOutput.ReadToEndAsync();
        File.Delete(image);
        // Only the digits of the OCR output are kept, which drops the trailing newline and stray
        // marks; a misread digit still gives a wrong code.
        return new string(text.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// A fresh address for each call keeps the mails of different tests and runs apart in the
    /// shared Maildir.
    /// </summary>
    static string NewAddress() => Guid.NewGuid().ToString("N") + "@example.com";

    // Every mail in the Maildir whose To header is the address, as its whole text.
    static List<string> MailsTo(string address) =>
        Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("MAILDIR")!, "new"))
            .Select(File.ReadAllText)
            .Where(mail => mail.Contains($"\nTo: {address}\n"))
            .ToList();

    /// <summary>
    /// Split gives one more piece than there are occurrences, so "aXbXa" split on "a" gives three
    /// pieces and a count of 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    [Theory]
    [InlineData("", "Home")]
    [InlineData("AboutUs", "About Us")]
    [InlineData("NewsAndEvents", "News and Events")]
    [InlineData("Reinsurance", "Reinsurance")]
    [InlineData("Products/Property", "Property")]
    [InlineData("Products/Marine", "Marine")]
    [InlineData("Products/EmployeeBenefits", "Employee Benefits")]
    [InlineData("Products/LiabilityAndCredit", "Liability and Credit")]
    [InlineData("Products/Miscellanous", "Miscellaneous")]
    [InlineData("Services/INDUSTRY", "Industry")]
    [InlineData("Services/Approach", "Approach")]
    [InlineData("Services/People", "People")]
    [InlineData("Services/GlobalServiceCapability", "Global Service Capability")]
    [InlineData("SpecialistAreas/Shipyards", "Shipyards")]
    [InlineData("SpecialistAreas/EnergyPowerAndNaturalResources", "Energy, Power and Natural Resources")]
    [InlineData("SpecialistAreas/PortsAndTerminals", "Ports and Terminals")]
    [InlineData("SpecialistAreas/PropertyAndConstruction", "Property and Construction")]
    [InlineData("Complaint", "Complaint")]
    [InlineData("ContactUs", "Contact Us")]
    public async Task PageOpensWithItsTitleAndTheHomePageLinksToIt(string path, string title)
    {
        var page = await Site.GetStringAsync(path);
        Assert.Contains($"<title>{WebUtility.HtmlEncode(title)} - NorneTro</title>", page);
        // The home page must also link to exactly this path, which for "" means href="/".
        Assert.Contains($"href=\"/{path}\"", await Site.GetStringAsync(""));
    }

    static Dictionary<string, string> Complaint(string email, string policyNo, string claimNo) => new()
    {
        ["Category"] = "Claims", ["BrokersOfficeWhereComplaintReceive"] = "Oslo", ["PolicyNo"] = policyNo, ["ClaimNo"] = claimNo,
        ["ComplaintantName"] = "Kari Nordmann", ["BriefSummaryOfComplaint"] = "Claim settled late", ["EmailID"] = email,
    };

    static string ComplaintNumber(string mail)
    {
        // Single fails unless the mail has exactly one Subject line.
        var subject = mail.Split('\n').Single(line => line.StartsWith("Subject: "));
        Assert.StartsWith("Subject: ZensaTec Complaint", subject);
        // The number is whatever follows the prefix, so "Subject: ZensaTec Complaint42" gives
        // "42".
        return subject.Substring("Subject: ZensaTec Complaint".Length);
    }

    [Fact]
    public async Task ComplaintIsStoredAndAcknowledgedByMailWithANewNumber()
    {
        string first = NewAddress(), second = NewAddress();
        // Two complaints are sent so that the second acknowledgement can be checked for a
        // different number.
        Assert.Equal(HttpStatusCode.OK, (await Post("Complaint/SaveData", Complaint(first, "POL-17", "CL-4"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post("Complaint/SaveData", Complaint(second, "POL-18", "CL-5"))).StatusCode);

        var mail = Assert.Single(MailsTo(first));
        var number = ComplaintNumber(mail);
        Assert.Contains($"complaint no. {number} of {DateTime.Now:dd/MM/yyyy}", mail);
        Assert.Contains("Kari Nordmann", mail);
        Assert.Contains("Complaint for: Claims", mail);
        Assert.Contains("Reference no.: POL-17", mail);
        Assert.Contains("Claim settled late", mail);
        Assert.NotEqual(number, ComplaintNumber(Assert.Single(MailsTo(second))));
    }

    [Fact]
    public async Task ComplaintWithoutPolicyAndClaimNumberIsAcknowledgedWithAnEmptyReference()
    {
        var email = NewAddress();
        Assert.Equal(HttpStatusCode.OK, (await Post("Complaint/SaveData", Complaint(email, "", ""))).StatusCode);
        // With empty policy and claim numbers, the reference line must be empty up to its line
        // break.
        Assert.Contains("Reference no.: <br />", Assert.Single(MailsTo(email)));
    }

    static Dictionary<string, string> Enquiry(string email, string name) => new()
    {
        ["FullName"] = name, ["EmailID"] = email, ["PhoneNo"] = "+47 1234", ["ContactMe"] = "Marine", ["Remark"] = "Cargo & hull \"cover\"",
    };

    [Fact]
    public async Task EnquiryIsMailedToTheCompanyAndAnsweredToTheSender()
    {
        var email = NewAddress();
        var name = "Ola & " + Guid.NewGuid().ToString("N");
        Assert.Equal(HttpStatusCode.OK, (await Post("ContactUs/SaveData", Enquiry(email, name))).StatusCode);

        // Every enquiry test mails the company address, so the mail is picked by the name, which
        // carries a fresh GUID; Assert.Single also fails on a duplicate.
        var enquiry = Assert.Single(MailsTo("contact@nornetro.example"), mail => mail.Contains(name));
        Assert.Contains($"\nFrom: {email}\n", enquiry);
        Assert.Contains($"\nSubject: Marine - {name}\n", enquiry);
        // The ampersand and quotes of the remark must reach the mail HTML-encoded.
        Assert.Contains("Cargo &amp; hull &quot;cover&quot;", enquiry);
        Assert.Contains($"Name : {WebUtility.HtmlEncode(name)}<br />Email : {email}<br />Mobile No. +47 1234", enquiry);

        var reply = Assert.Single(MailsTo(email));
        Assert.Contains($"Dear {WebUtility.HtmlEncode(name)},", reply);
        Assert.Contains("Mobile: +47 1234", reply);
        Assert.Contains($"Email: {email}", reply);
        // Count checks that the remark and the signature appear exactly once in the reply, not
        // merely at least once.
        Assert.Equal(1, Count(reply, "Cargo &amp; hull &quot;cover&quot;"));
        Assert.Equal(1, Count(reply, "Regards,<br />NorneTro"));
    }

    [Fact]
    public async Task EnquiryWithoutEmailAddressFailsAndSendsNoMail()
    {
        var name = "Ola " + Guid.NewGuid().ToString("N");
        // Post still supplies a valid captcha code, so the failure comes from the empty EmailID
        // alone.
        Assert.NotEqual(HttpStatusCode.OK, (await Post("ContactUs/SaveData", Enquiry("", name))).StatusCode);
        Assert.DoesNotContain(MailsTo("contact@nornetro.example"), mail => mail.Contains(name));
    }

    [Theory]
    [InlineData("Complaint/SaveData")]
    [InlineData("ContactUs/SaveData")]
    public async Task FormIsSentOnlyWithTheCaptchaCodeOfItsImageAndOnlyOnce(string path)
    {
        var email = NewAddress();
        var form = path.StartsWith("Complaint") ? Complaint(email, "POL-19", "CL-6") : Enquiry(email, "Ola");
        // With the key present but empty, Post sends no code read from an image, and the form must
        // be refused.
        form["CaptchaCode"] = "";
        Assert.NotEqual(HttpStatusCode.OK, (await Post(path, form)).StatusCode);
        form["CaptchaCode"] = await CaptchaCode();
        // The code read from a new image is accepted once; the same form sent again is refused
        // because the site removes the session's code at its first check.
        Assert.Equal(HttpStatusCode.OK, (await Post(path, form)).StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, (await Post(path, form)).StatusCode);
        // Only the accepted post may produce a mail to the sender's address.
        Assert.Single(MailsTo(email));
    }
}
