/*
 * Pins down the AuxFunctions rules and node creation with fixed inputs and expected outputs. Most
 * checks call pure functions. The last test writes nodes under parent 1134 and relies on the
 * unique name it builds to stay independent of earlier runs.
 */
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using System;
using System.Linq;
using Umbraco.Core.Models;
using Xunit;

namespace Site.Tests
{
    /// <summary>The rules the site's actions rest on: passwords, names, dates, currencies, text checks, node creation.</summary>
    public class RulesTests
    {
        [Fact]
        public void Encrypt_and_Decrypt_round_trip_and_survive_spaces_for_plus()
        {
            string cipher = AuxFunctions.Encrypt("48213");
            Assert.NotEqual("48213", cipher);
            Assert.Equal("48213", AuxFunctions.Decrypt(cipher));
            // Turning every '+' into a space, as form and query decoding does, must not spoil the
            // cipher: Decrypt still restores the text, non-ASCII characters included.
            Assert.Equal("é+ü", AuxFunctions.Decrypt(AuxFunctions.Encrypt("é+ü").Replace('+', ' ')));
        }

        [Fact]
        public void CleanName_drops_the_number_of_a_repeated_name()
        {
            Assert.Equal("Tomás Silva", AuxFunctions.CleanName("Tomás Silva #2"));
            Assert.Equal("Tomás Silva", AuxFunctions.CleanName("Tomás Silva #10"));
            // Only a trailing '#' followed by digits is dropped, so "#A" stays.
            Assert.Equal("Sala #A", AuxFunctions.CleanName("Sala #A"));
        }

        [Fact]
        public void Date_helpers_pad_and_parse()
        {
            var date = new DateTime(2026, 3, 7, 8, 5, 0);
            Assert.Equal("2026-03-07", AuxFunctions.GetDateFormatted(date));
            Assert.Equal("08:05", AuxFunctions.GetTimeFormatted(date));
            Assert.Equal("2026-03-07 08:05", AuxFunctions.GetDateTimeFormatted(date));
            // A null date gives an empty string.
            Assert.Equal("", AuxFunctions.GetDateTimeFormatted(null));
            // Unpadded month and day numbers parse as well.
            Assert.Equal(new DateTime(2026, 3, 7), AuxFunctions.ConvertStringToDatetime("2026-3-7"));
            // SubtractTwoDates measures back from now: 5 minutes ago reads in minutes, 3 hours ago
            // in hours and 2 days ago in days.
            Assert.Equal("5 min", AuxFunctions.SubtractTwoDates(DateTime.Now.AddMinutes(-5)));
            Assert.Equal("3 h", AuxFunctions.SubtractTwoDates(DateTime.Now.AddHours(-3)));
            Assert.Equal("2 d", AuxFunctions.SubtractTwoDates(DateTime.Now.AddDays(-2)));
        }

        [Fact]
        public void Currency_lookups_find_regions_by_currency_and_country()
        {
            // Currency codes match in any case, so "eur" finds the euro symbol.
            Assert.Equal("€", AuxFunctions.GetCurrencySymbol("eur"));
            Assert.Equal("BRL", AuxFunctions.GetCurrency("BRL").ISOCurrencySymbol);
            // GetCurrencyByIsoCode takes a country code and returns that country's currency.
            Assert.Equal("EUR", AuxFunctions.GetCurrencyByIsoCode("PT").ISOCurrencySymbol);
            var symbols = AuxFunctions.GetCurrencySymbolList();
            Assert.Contains("EUR", symbols);
            // The symbol list holds each code once, in sorted order.
            Assert.Equal(symbols.Distinct().OrderBy(x => x), symbols);
            // An unknown code throws rather than returning null.
            Assert.Throws<InvalidOperationException>(() => AuxFunctions.GetCurrency("XYZ"));
        }

        [Fact]
        public void Text_checks_find_urls_emails_and_phones()
        {
            Assert.True(AuxFunctions.StringContainsUrls("veja https://clinic.example/a"));
            // A bare domain without a scheme does not count as a URL.
            Assert.False(AuxFunctions.StringContainsUrls("veja clinic.example"));
            Assert.True(AuxFunctions.StringContainsEmails("escreva para a.b@clinic.example"));
            Assert.False(AuxFunctions.StringContainsEmails("escreva para a.b"));
            Assert.True(AuxFunctions.StringContainsPhoneNumbers("ligue 912345678"));
            // Digits broken up by spaces do not count as one phone number.
            Assert.False(AuxFunctions.StringContainsPhoneNumbers("ligue 912 345"));
            Assert.True(AuxFunctions.emailIsValid("marta.silva@example.com"));
            Assert.False(AuxFunctions.emailIsValid("marta silva@example.com"));
            Assert.Equal("negrito", AuxFunctions.StripHtmlTags("<b>negrito</b>&nbsp;"));
            // Letters, digits, underscore and dot stay, while the space, "ç" and "!" are removed.
            Assert.Equal("a_b.c1", AuxFunctions.RemoveSpecialCharacters("a_b.c1 ç!"));
        }

        [Fact]
        public void CreateContentParentNode_creates_once_and_Always_numbers_repeats()
        {
            string nome = "Nó " + Guid.NewGuid().ToString("N");
            UmbracoRepository.SaveAndPublishContentNode(UmbracoRepository.CreateContentParentNode(1134, "errorLog", nome));
            // Creation compares names without case, so an upper-cased copy of a saved name gives
            // null instead of a node.
            Assert.Null(UmbracoRepository.CreateContentParentNode(1134, "errorLog", nome.ToUpper()));

            // CreateContentParentNodeAlways instead adds " #2" to a name that is taken.
            IContent segundo = UmbracoRepository.CreateContentParentNodeAlways(1134, "errorLog", nome);
            Assert.Equal(nome + " #2", segundo.Name);
            UmbracoRepository.SaveAndPublishContentNode(segundo);
            // Once " #2" is saved, the next copy gets " #3", so the number follows the saved
            // repeats.
            Assert.Equal(nome + " #3", UmbracoRepository.CreateContentParentNodeAlways(1134, "errorLog", nome).Name);
        }
    }
}
