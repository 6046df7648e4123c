// Stand-in for combit List & Label 25's ObjectDataProvider: hands an object (or a list of objects)
// to the report engine; its public properties become the columns.
namespace combit.ListLabel25.DataProviders
{
    public class ObjectDataProvider
    {
        public ObjectDataProvider(object obj)
        {
            Object = obj;
        }

        public object Object { get; }
    }
}
