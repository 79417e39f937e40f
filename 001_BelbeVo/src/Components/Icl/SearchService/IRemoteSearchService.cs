/*
 * Starts and ends a search session known by a guid. The generic form takes, for each session, a
 * result count and the data items, and notes when a batch ends and whether more results follow.
 */
namespace BelbeVo.Components.Icl.SearchService
{
	public interface IRemoteSearchService
	{
		string SearchSessionGuid { get; }
		void InitSearchSession();
		void DisposeSearchSession();
	}

	public interface IRemoteSearchService<in TData> : IRemoteSearchService where TData : class
	{
		void ProcessSearchResult(string sessionGuid, int resultCount, bool hasMoreResults = false);
		void ProcessSearchData(string sessionGuid, TData data, bool isLastInBatch);
	}
}
