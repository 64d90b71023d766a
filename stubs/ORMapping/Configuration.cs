// Stand-in for the O/R mapper's broker: Configuration().openBroke() gives an IObjectBroker that is its
// own connection and transaction, writing objects as ORMappingGoatUtil does.
using System.Data.OleDb;

namespace ORMapping
{
	public interface IObjectBroker
	{
		void beginTransaction();
		void insert(object obj,int flag);
		void update(object obj,int flag);
		void commit();
		void rollback();
	}
}

namespace ORMapping.Configuration
{
	public class Configuration
	{
		public IObjectBroker openBroke()
		{
			return new ObjectBroker();
		}
	}

	class ObjectBroker : IObjectBroker
	{
		OleDbConnection connection=ORMappingGoatUtil.Open();
		OleDbTransaction transaction;

		public void beginTransaction()
		{
			transaction=connection.BeginTransaction();
		}

		public void insert(object obj,int flag)
		{
			ORMappingGoatUtil.Insert(connection,transaction,obj);
		}

		public void update(object obj,int flag)
		{
			ORMappingGoatUtil.Update(connection,transaction,obj);
		}

		public void commit()
		{
			transaction.Commit();
			connection.Close();
		}

		public void rollback()
		{
			transaction.Rollback();
			connection.Close();
		}
	}
}
