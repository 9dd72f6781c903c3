/*
 * Plain data holder for an id, title and subtitle, set at construction or afterwards.
 */
namespace QuadaLix
{
	public class ListRecord
	{
        public string Id { get; set; }
		public string Title { get; set; }
		public string SubTitle { get; set; }

		public ListRecord() { }

		public ListRecord(string id, string title, string subTitle)
		{
			Id = id;
			Title = title;
			SubTitle = subTitle;
		}
	}
}
