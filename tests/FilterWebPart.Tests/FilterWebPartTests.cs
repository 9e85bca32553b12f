/*
 * Checks three things about the filter web part. A FilterField list survives a round trip through
 * XML. The part acts as its own filter connection provider and keeps the consumer schema it is
 * given. On a host with no licence it renders only the expired-trial notice. The last test sets
 * HttpContext.Current to a request for an unlicensed host before it builds the part.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using Xunit;
using Part = FilterWebPart.FilterWebPart;

namespace FilterWebPart.Tests
{
    public class FilterWebPartTests
    {
        [Fact]
        public void FilterFieldsComeBackFromXml()
        {
            var fields = new List<FilterField>
            {
                new FilterField { SourceWebPartTitle = "Tasks", SourceWebPartId = "g_1", TitleField = "Title", InternalNameField = "Title" },
                new FilterField { SourceWebPartTitle = "Tasks", SourceWebPartId = "g_1", TitleField = "Status", InternalNameField = "Status", UseDropDownList = true }
            };

            // ListToXml writes out both fields and GetListFromXml parses them back, so their order
            // and the UseDropDownList flag must come through unchanged.
            var loaded = FilterField.GetListFromXml(FilterField.ListToXml(fields));

            Assert.Equal(new[] { "Title", "Status" }, loaded.ConvertAll(field => field.InternalNameField));
            Assert.Equal(new[] { false, true }, loaded.ConvertAll(field => field.UseDropDownList));
            // An empty string gives back an empty list rather than throwing.
            Assert.Empty(FilterField.GetListFromXml(""));
        }

        [Fact]
        public void PartIsAFilterConnectionProvider()
        {
            var part = new Part();
            IDictionary parameters = null;
            var schema = new PropertyDescriptorCollection(null);

            // GetParametersData hands its dictionary to the callback; since no filter values have
            // been set, that dictionary is expected to be empty.
            part.GetParametersData(data => parameters = data);
            part.SetConsumerSchema(schema);

            // ConnectionInterface returns the part itself, so one object is both the web part and
            // the provider.
            Assert.Same(part, part.ConnectionInterface());
            Assert.Empty(parameters);
            Assert.Same(schema, part.Schema);
        }

        [Fact]
        public void UnlicensedHostGetsTheExpiredTrialOnly()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://unlicensed.example/", ""), new HttpResponse(TextWriter.Null));
            var part = new Part();
            var html = new StringWriter();

            part.FindControl("Part"); // creates the child controls, as the page does before it renders
            foreach (Control control in ((Control)part).Controls)
                control.RenderControl(new HtmlTextWriter(html));

            // Only one child control may be created for an unlicensed host, and its HTML must
            // carry the red notice.
            Assert.Single(((Control)part).Controls);
            Assert.Contains("<span style=\"color:red;\">Trial period expired</span>", html.ToString());
        }
    }
}
