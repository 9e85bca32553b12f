using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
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

            var loaded = FilterField.GetListFromXml(FilterField.ListToXml(fields));

            Assert.Equal(new[] { "Title", "Status" }, loaded.ConvertAll(field => field.InternalNameField));
            Assert.Equal(new[] { false, true }, loaded.ConvertAll(field => field.UseDropDownList));
            Assert.Empty(FilterField.GetListFromXml(""));
        }

        [Fact]
        public void PartIsAFilterConnectionProvider()
        {
            var part = new Part();
            IDictionary parameters = null;
            var schema = new PropertyDescriptorCollection(null);

            part.GetParametersData(data => parameters = data);
            part.SetConsumerSchema(schema);

            Assert.Same(part, part.ConnectionInterface());
            Assert.Empty(parameters);
            Assert.Same(schema, part.Schema);
        }
    }
}
