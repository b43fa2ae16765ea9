/*
 * Checks the custom-scheme book link passed on the command line: recognising and parsing it into
 * fields, judging it valid, and building the launch URL that JacPlusLibrary derives from it. Link
 * carries every field as a percent- and plus-encoded query parameter.
 */
using System;
using System.Text.RegularExpressions;
using Fennovan.JalsaVel.Online;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class BookLinkTests
    {
        private const string Link = "dalviria://webbook/?type=basic&tool_consumer_instance_guid=g1&base_url=https%3A%2F%2Fstore.example%2F" +
            "&context_id=c1&user_id=u1&lis_person_contact_email_primary=a%40b.example&lis_person_name_family=Doe" +
            "&lis_person_name_given=Jo&roles=Learner&title=A+Book&author=An+Author&book_id=42&publisher=Pub";

        [Fact]
        public void CommandLineLinkParsesIntoAValidBookLink()
        {
            Assert.True(BookLinkUri.IsBookLinkUri(Link));
            BookLinkUri uri = BookLinkUri.Parse(Link);
            Assert.True(uri.IsValid);
            // The percent escapes in base_url are decoded, and the plus in title becomes a space.
            Assert.Equal("https://store.example/", uri.base_url);
            Assert.Equal("A Book", uri.title);
            // The link's own text is recognised as a link again.
            Assert.True(BookLinkUri.IsBookLinkUri(uri.ToString()));
        }

        [Fact]
        public void LinkMissingARequiredFieldIsNotValid()
        {
            // Dropping book_id still parses but fails validity; plain text parses to null; an
            // https URL with the same path is not a book link because its scheme differs.
            Assert.False(BookLinkUri.Parse(Link.Replace("&book_id=42", "")).IsValid);
            Assert.Null(BookLinkUri.Parse("not a link"));
            Assert.False(BookLinkUri.IsBookLinkUri("https://store.example/webbook/?type=basic"));
        }

        [Fact]
        public void LinkWithoutCustomDestinationGivesALaunchUrl()
        {
            JacPlusLaunchUrl launchUrl = new JacPlusLibrary().GetLaunchUrl(BookLinkUri.Parse(Link));
            Assert.StartsWith("https://store.example/?", launchUrl.FullUrl);
            // Link has no custom destination, so the parameter is present with an empty value.
            Assert.Contains("&custom_destination=&", launchUrl.FullUrl);
        }

        [Fact]
        public void LaunchUrlCarriesTheRolesAndAUnixTimestamp()
        {
            JacPlusLaunchUrl launchUrl = new JacPlusLibrary().GetLaunchUrl(BookLinkUri.Parse(Link));
            Assert.Contains("&roles=Learner&", launchUrl.FullUrl);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            long timestamp = long.Parse(Regex.Match(launchUrl.FullUrl, "oauth_timestamp=([0-9]+)").Groups[1].Value);
            // The timestamp is in Unix seconds; the sixty-second window allows for slow runs.
            Assert.InRange(timestamp, now - 60, now + 60);
        }
    }
}
