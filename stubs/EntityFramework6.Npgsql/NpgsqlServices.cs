// Stands for the EntityFramework6.Npgsql package: the Entity Framework 6 provider for PostgreSQL over Npgsql
// (provider services, provider manifest, SQL generation for EF command trees, default connection factory).
namespace Npgsql
{
	using System;
	using System.Data.Common;
	using System.Data.Entity.Core.Common;
	using System.Data.Entity.Core.Common.CommandTrees;
	using System.Data.Entity.Core.Metadata.Edm;
	using System.Data.Entity.Infrastructure;
	using System.IO;
	using System.Linq;
	using System.Xml;

	/// <summary>Creates Npgsql connections from connection strings.</summary>
	public class NpgsqlConnectionFactory : IDbConnectionFactory
	{
		public DbConnection CreateConnection(string nameOrConnectionString) => new NpgsqlConnection(nameOrConnectionString);
	}

	/// <summary>Entity Framework provider services for PostgreSQL.</summary>
	public class NpgsqlServices : DbProviderServices
	{
		public static NpgsqlServices Instance { get; } = new NpgsqlServices();

		/// <summary>
		/// The token is a fixed string and the connection is never opened, whereas the real
		/// provider derives the token from the connected server's version.
		/// </summary>
		protected override string GetDbProviderManifestToken(DbConnection connection) => "15";

		/// <summary>
		/// The manifest knows only the six store types listed below, far fewer than the real
		/// provider maps.
		/// </summary>
		protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new Manifest();

		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
		{
			var cmd = new NpgsqlCommand();
			cmd.CommandText = new SqlGen { Cmd = cmd }.Tree(commandTree);
			foreach (var p in commandTree.Parameters)
				cmd.Parameters.Add(new NpgsqlParameter { ParameterName = p.Key });
			return CreateCommandDefinition(cmd);
		}
	}

	/// <summary>The store types: uuid, bool, int4, int8, text, timestamp.</summary>
	internal class Manifest : DbXmlEnabledProviderManifest
	{
		private const string Xml = "<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>" +
			"<Type Name='uuid' PrimitiveTypeKind='Guid'/><Type Name='bool' PrimitiveTypeKind='Boolean'/>" +
			"<Type Name='int4' PrimitiveTypeKind='Int32'/><Type Name='int8' PrimitiveTypeKind='Int64'/>" +
			"<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength DefaultValue='1073741823' Constant='true'/>" +
			"<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>" +
			"<Type Name='timestamp' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision Minimum='0' Maximum='6' DefaultValue='6' Constant='false'/></FacetDescriptions></Type>" +
			"</Types><Functions/></ProviderManifest>";

		public Manifest() : base(XmlReader.Create(new StringReader(Xml))) { }

		/// <summary>
		/// Store schema information is refused outright, unlike the real provider, which supplies
		/// it.
		/// </summary>
		protected override XmlReader GetDbInformation(string informationType) => throw new NotSupportedException(informationType);

		public override bool SupportsInExpression() => true;

		public override TypeUsage GetEdmType(TypeUsage storeType) =>
			TypeUsage.CreateDefaultTypeUsage(((PrimitiveType)storeType.EdmType).GetEdmPrimitiveType());

		public override TypeUsage GetStoreType(TypeUsage edmType) => TypeUsage.CreateDefaultTypeUsage(
			GetStoreTypes().First(t => t.PrimitiveTypeKind == ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind));
	}

	/// <summary>
	/// Writes PostgreSQL for a command tree. Each relational node becomes a sub-select aliased by its binding's
	/// variable name; joins flatten their sides' columns to "variable.column" names so property paths stay unique.
	/// </summary>
	internal class SqlGen
	{
		public NpgsqlCommand Cmd;

		public string Tree(DbCommandTree tree)
		{
			switch (tree)
			{
				case DbQueryCommandTree q:
					return Rel(q.Query);
				case DbInsertCommandTree i:
					var sets = i.SetClauses.Cast<DbSetClause>().ToList();
					return $"INSERT INTO {Sub(i.Target)} ({string.Join(", ", sets.Select(s => Q(((DbPropertyExpression)s.Property).Property.Name)))})" +
						$" VALUES ({string.Join(", ", sets.Select(s => E(s.Value)))})" + Returning(i.Returning);
				case DbUpdateCommandTree u:
					return $"UPDATE {Sub(u.Target)} SET " + string.Join(", ", u.SetClauses.Cast<DbSetClause>()
						.Select(s => Q(((DbPropertyExpression)s.Property).Property.Name) + " = " + E(s.Value))) +
						$" WHERE {E(u.Predicate)}" + Returning(u.Returning);
				case DbDeleteCommandTree d:
					return $"DELETE FROM {Sub(d.Target)} WHERE {E(d.Predicate)}";
			}
			// Only query, insert, update and delete trees are turned into SQL; function command
			// trees and other kinds throw.
			throw new NotSupportedException(tree.GetType().Name);
		}

		private string Returning(DbExpression e) => e == null ? "" : " RETURNING " + Cols(e);

		private static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

		// Column paths of a value of this type: "column" for entities and rows, "outer.inner" for nested rows.
		private static string[] Paths(TypeUsage t) => t.EdmType is StructuralType st
			? st.Members.OfType<EdmProperty>().SelectMany(m => m.TypeUsage.EdmType is StructuralType ? Paths(m.TypeUsage).Select(p => m.Name + "." + p) : new[] { m.Name }).ToArray()
			: new[] { "C" };

		private static string Sides(params DbExpressionBinding[] bs) => string.Join(", ", bs.SelectMany(b => Paths(b.VariableType)
			.Select(p => $"{Q(b.VariableName)}.{Q(p)} AS {Q(b.VariableName + "." + p)}")));

		private string Cols(DbExpression e, string prefix = "") => e is DbNewInstanceExpression n && n.ResultType.EdmType is RowType row
			? string.Join(", ", row.Properties.Select((p, i) => Cols(n.Arguments[i], prefix + p.Name + ".")))
			: E(e) + " AS " + Q(prefix == "" ? "C" : prefix.TrimEnd('.'));

		private string Keys(System.Collections.Generic.IEnumerable<DbSortClause> keys) =>
			" ORDER BY " + string.Join(", ", keys.Select(k => E(k.Expression) + (k.Ascending ? "" : " DESC")));

		public string Rel(DbExpression e)
		{
			switch (e)
			{
				case DbScanExpression s:
					return "SELECT * FROM " + Q(s.Target.Schema) + "." + Q(s.Target.Table);
				case DbFilterExpression f:
					return $"SELECT * FROM {Sub(f.Input)} WHERE {E(f.Predicate)}";
				case DbProjectExpression p:
					return $"SELECT {Cols(p.Projection)} FROM {Sub(p.Input)}";
				case DbSortExpression s:
					return $"SELECT * FROM {Sub(s.Input)}" + Keys(s.SortOrder);
				case DbLimitExpression l:
					return (l.Argument is DbSortExpression ? Rel(l.Argument) : $"SELECT * FROM ({Rel(l.Argument)}) AS \"L\"") + " LIMIT " + E(l.Limit);
				case DbDistinctExpression d:
					return $"SELECT DISTINCT * FROM ({Rel(d.Argument)}) AS \"D\"";
				case DbJoinExpression j:
					var kind = j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? "LEFT" : j.ExpressionKind == DbExpressionKind.FullOuterJoin ? "FULL" : "INNER";
					return $"SELECT {Sides(j.Left, j.Right)} FROM {Sub(j.Left)} {kind} JOIN {Sub(j.Right)} ON {E(j.JoinCondition)}";
				case DbNewInstanceExpression n:
					return string.Join(" UNION ALL ", n.Arguments.Select(a => "SELECT " + Cols(a)));
			}
			// Any relational node outside this switch (group by, apply, cross join, skip, set
			// operations and others) throws NotSupportedException rather than being translated.
			throw new NotSupportedException(e.ExpressionKind.ToString());
		}

		private string Sub(DbExpressionBinding b) =>
			(b.Expression is DbScanExpression s ? Q(s.Target.Schema) + "." + Q(s.Target.Table) : "(" + Rel(b.Expression) + ")") + " AS " + Q(b.VariableName);

		private string Path(DbExpression e, string path) => e is DbPropertyExpression p
			? Path(p.Instance, p.Property.Name + (path == null ? "" : "." + path))
			: Q(((DbVariableReferenceExpression)e).VariableName) + "." + Q(path ?? "C");

		private static readonly System.Collections.Generic.Dictionary<DbExpressionKind, string> Ops = new System.Collections.Generic.Dictionary<DbExpressionKind, string>
		{
			[DbExpressionKind.Equals] = "=", [DbExpressionKind.NotEquals] = "<>", [DbExpressionKind.LessThan] = "<",
			[DbExpressionKind.GreaterThan] = ">", [DbExpressionKind.LessThanOrEquals] = "<=", [DbExpressionKind.GreaterThanOrEquals] = ">="
		};

		public string E(DbExpression e)
		{
			switch (e)
			{
				case DbConstantExpression c:
					var name = "c" + Cmd.Parameters.Count;
					Cmd.Parameters.AddWithValue(name, c.Value);
					return "@" + name;
				case DbNullExpression _:
					return "NULL";
				case DbParameterReferenceExpression p:
					return "@" + p.ParameterName;
				case DbPropertyExpression _:
				case DbVariableReferenceExpression _:
					return Path(e, null);
				case DbComparisonExpression c:
					return $"({E(c.Left)} {Ops[c.ExpressionKind]} {E(c.Right)})";
				case DbAndExpression a:
					return $"({E(a.Left)} AND {E(a.Right)})";
				case DbOrExpression o:
					return $"({E(o.Left)} OR {E(o.Right)})";
				case DbNotExpression n:
					return $"(NOT {E(n.Argument)})";
				case DbIsNullExpression n:
					return $"({E(n.Argument)} IS NULL)";
				case DbIsEmptyExpression x:
					return $"(NOT EXISTS ({Rel(x.Argument)}))";
				case DbInExpression i:
					return $"({E(i.Item)} IN ({string.Join(", ", i.List.Select(E))}))";
				case DbCaseExpression c:
					return "CASE" + string.Concat(c.When.Select((w, i) => $" WHEN {E(w)} THEN {E(c.Then[i])}")) + $" ELSE {E(c.Else)} END";
			}
			// Expressions outside this switch, such as arithmetic, casts, LIKE and canonical
			// function calls, throw here rather than being translated.
			throw new NotSupportedException(e.ExpressionKind.ToString());
		}
	}
}
