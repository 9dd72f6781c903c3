/*
 * Declares an internal class with only an empty parameterless constructor.
 */
using System.Linq.Expressions;
using SQLite;

namespace QuadaLix
{
	internal class TableClasses
	{
		public TableClasses()
		{
		}
	}
}
