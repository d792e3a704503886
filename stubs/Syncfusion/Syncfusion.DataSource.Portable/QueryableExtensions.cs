// Stand-in for Syncfusion.DataSource.Extensions (Syncfusion.DataSource.Portable): Count() of an untyped IQueryable, as CalenderPage counts a day's appointments.
using System.Linq;

namespace Syncfusion.DataSource.Extensions
{
    public static class QueryableExtensions
    {
        public static int Count(this IQueryable source)
        {
            int n = 0;
            foreach (var _ in source) n++;
            return n;
        }
    }
}
