using System;
using System.Xml;
using Ixmebex.Helpers;
using Xunit;

namespace Ixmebex.Tests
{
    public class CommonTimeTests
    {
        private static readonly CommonTime s_Saved = new CommonTime(2016, 12, 13, 15, 26, 27);

        [Fact]
        public void SavedAsElementAndAttribute_LoadsBackAsTheSameInstant()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Job");
            doc.AppendChild(root);

            s_Saved.SaveElement(ref doc, ref root, "Saved");
            s_Saved.SaveAttribute(ref doc, ref root, "At");
            root.SetAttribute("Offset", "2016-12-14T03:26:27.000000+12:00");

            Assert.Equal("2016-12-13T15:26:27.000000Z", root["Saved"].InnerText);
            Assert.Equal("2016-12-13T15:26:27.000000Z", root.GetAttribute("At"));
            Assert.Equal(s_Saved, CommonTime.LoadElement(root, "Saved", CommonTime.Invalid));
            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, "At", CommonTime.Invalid));
            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, "Offset", CommonTime.Invalid));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("2016-12-13T15:26:27.000000")]
        [InlineData("not a time")]
        public void MissingZonelessOrUnreadableValues_LoadAsTheDefault_AndAMissingElementIsLogged(string sText)
        {
            string sName = "T" + Guid.NewGuid().ToString("N");
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Job");
            if (sText != null)
            {
                root.SetAttribute(sName, sText);
                root.AppendChild(doc.CreateElement(sName)).InnerText = sText;
            }

            Assert.Equal(s_Saved, CommonTime.LoadAttribute(root, sName, s_Saved));
            Assert.Equal(s_Saved, CommonTime.LoadElement(root, sName, s_Saved));
            Assert.Single(LoggedEntries.Containing(sName));
        }
    }
}
