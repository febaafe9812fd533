using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

namespace DatabaseUtility
{
	/// <summary>
	/// sqlite-net's async connection with the shorter forms the data layer calls.
	/// </summary>
	public class SQLiteAsyncConnection : SQLite.SQLiteAsyncConnection
	{
		public SQLiteAsyncConnection(string databasePath, bool storeDateTimeAsTicks)
			: base(databasePath, storeDateTimeAsTicks)
		{
		}

		public Task<CreateTablesResult> CreateTablesAsync(params Type[] types)
		{
			return CreateTablesAsync(CreateFlags.None, types);
		}

		// The query is not started once the source has been cancelled
		public Task<List<T>> QueryAsync<T>(string query, CancellationTokenSource source, params object[] args) where T : new()
		{
			source.Token.ThrowIfCancellationRequested();
			return QueryAsync<T>(query, args);
		}
	}
}
