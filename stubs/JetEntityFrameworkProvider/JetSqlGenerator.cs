// Stand-in for the SQL generation of JetEntityFrameworkProvider, the Entity Framework 6 provider for
// Jet, which is not served: it writes Jet SQL for the command trees that this program's queries and
// SaveChanges produce (scan, filter, projection, sort, TOP, DISTINCT, COUNT, inner joins, EXISTS, IN,
// IIF, and INSERT, UPDATE and DELETE), and no more. Every
// relational step that cannot join the SELECT beneath it wraps that SELECT as a derived table. Values
// go as OleDb parameters, in the order in which they stand in the text.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JetEntityFrameworkProvider
{
    /// <summary>
    /// Relation turns the relational nodes of the tree into SqlSelect objects, and the Visit
    /// overrides write scalar expressions. Both read _scope, which maps each bound variable to a
    /// Symbol tree of the column SQL of its row. Input, JoinInput and BindTarget must fill _scope
    /// before any expression under that binding is written. Materialize gives a SELECT its aliased
    /// column list and Shape only when it is rendered, wrapped or made DISTINCT. Each value is
    /// stored in _parameters and written as a numbered marker, which CreateCommand swaps for ? and
    /// an OleDbParameter; Int16, Int32 and Byte constants in queries are written inline instead.
    /// </summary>
    internal sealed class JetSqlGenerator : DbExpressionVisitor<string>
    {
        /// <summary>A column (Sql set) or a row of named members, as the SQL reaches them.</summary>
        private sealed class Symbol
        {
            public string Sql;
            public List<KeyValuePair<string, Symbol>> Members = new List<KeyValuePair<string, Symbol>>();

            public Symbol Member(string name) => Members.First(m => m.Key == name).Value;
        }

        /// <summary>A SELECT statement being built: Row says how its FROM reaches its rows while
        /// it has no column list; Shape names the columns of its list.</summary>
        private sealed class SqlSelect
        {
            public string Top, From, Where, GroupBy, OrderBy;
            public bool Distinct, IsJoin;
            public Symbol Row, Shape;
            public List<string> Columns;

            public bool IsPlain => Columns == null && Top == null && Where == null && GroupBy == null && OrderBy == null && !Distinct;
        }

        private readonly bool _constantsAsParameters;
        private readonly string _singleRowTable;
        private readonly Dictionary<string, Symbol> _scope = new Dictionary<string, Symbol>();
        private readonly HashSet<string> _aliases = new HashSet<string>();
        private readonly List<Tuple<string, TypeUsage, object>> _parameters = new List<Tuple<string, TypeUsage, object>>();

        private JetSqlGenerator(DbCommandTree tree)
        {
            _constantsAsParameters = !(tree is DbQueryCommandTree);
            // Any table gives Jet a single row through an aggregate with no GROUP BY.
            _singleRowTable = tree.MetadataWorkspace.GetItems<EntityContainer>(DataSpace.SSpace).SelectMany(c => c.BaseEntitySets).Select(TableName).FirstOrDefault();
        }

        public static JetCommand CreateCommand(DbCommandTree tree)
        {
            var generator = new JetSqlGenerator(tree);
            var command = new JetCommand();
            string sql;
            switch (tree)
            {
                case DbQueryCommandTree query:
                    sql = generator.Render(generator.Relation(query.Query, "Query"));
                    command.ColumnTypes = ColumnTypes(((CollectionType)query.Query.ResultType.EdmType).TypeUsage);
                    break;
                case DbInsertCommandTree insert:
                    var setClauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    string table = generator.BindTarget(insert.Target);
                    sql = "INSERT INTO " + table + " (" + string.Join(", ", setClauses.Select(c => generator.Sql(c.Property)))
                        + ") VALUES (" + string.Join(", ", setClauses.Select(c => generator.Sql(c.Value))) + ")";
                    if (insert.Returning != null)
                    {
                        var returning = (DbNewInstanceExpression)insert.Returning;
                        var row = (RowType)returning.ResultType.EdmType;
                        var identity = Properties(((DbScanExpression)insert.Target.Expression).Target).First(p => p.StoreGeneratedPattern == StoreGeneratedPattern.Identity);
                        command.IdentityQuery = "SELECT " + string.Join(", ", returning.Arguments.Select((a, i) => generator.Sql(a) + " AS " + Quote(row.Properties[i].Name)))
                            + " FROM " + table + " WHERE " + Quote(identity.Name) + " = @@IDENTITY";
                        command.ColumnTypes = ColumnTypes(returning.ResultType);
                    }
                    break;
                case DbUpdateCommandTree update:
                    if (update.Returning != null)
                        throw new NotSupportedException("Jet provider: UPDATE with returned values");
                    sql = "UPDATE " + generator.BindTarget(update.Target) + " SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => generator.Sql(c.Property) + " = " + generator.Sql(c.Value)))
                        + " WHERE " + generator.Sql(update.Predicate);
                    break;
                case DbDeleteCommandTree delete:
                    sql = "DELETE FROM " + generator.BindTarget(delete.Target) + " WHERE " + generator.Sql(delete.Predicate);
                    break;
                default:
                    throw new NotSupportedException("Jet provider: " + tree.CommandTreeKind);
            }
            // Jet binds parameters by position: one ? and one parameter for each place a value stands.
            command.CommandText = Regex.Replace(sql, "\u0001(\\d+)\u0002", m =>
            {
                var parameter = generator._parameters[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)];
                command.Parameters.Add(CreateParameter(parameter.Item1, parameter.Item2, parameter.Item3));
                return "?";
            });
            return command;
        }

        private static OleDbParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var parameter = new OleDbParameter { ParameterName = name, Value = value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture) : value ?? DBNull.Value };
            Facet maxLength;
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: parameter.OleDbType = OleDbType.Boolean; break;
                case PrimitiveTypeKind.Int16: parameter.OleDbType = OleDbType.SmallInt; break;
                case PrimitiveTypeKind.Int32: parameter.OleDbType = OleDbType.Integer; break;
                // Jet refuses the DBTimeStamp that OleDb gives a DateTime with fractions of a second.
                case PrimitiveTypeKind.DateTime: parameter.OleDbType = OleDbType.Date; break;
                case PrimitiveTypeKind.String:
                    bool isText = type.Facets.TryGetValue("MaxLength", false, out maxLength) && !maxLength.IsUnbounded && maxLength.Value != null && (int)maxLength.Value <= 255;
                    parameter.OleDbType = isText || !(value is string) || ((string)value).Length <= 255 ? OleDbType.VarWChar : OleDbType.LongVarWChar;
                    break;
            }
            return parameter;
        }

        private static Type[] ColumnTypes(TypeUsage element)
        {
            return ((StructuralType)element.EdmType).Members.Select(m => (m.TypeUsage.EdmType as PrimitiveType)?.ClrEquivalentType).ToArray();
        }

        private static string Quote(string name) => "[" + name + "]";

        private static IEnumerable<EdmProperty> Properties(EntitySetBase set) => set.ElementType.Members.OfType<EdmProperty>();

        private static string TableName(EntitySetBase set) => (set as EntitySet)?.Table ?? set.Name;

        private string Unique(string hint)
        {
            string alias = hint;
            for (int i = 1; !_aliases.Add(alias); i++)
                alias = hint + i.ToString(CultureInfo.InvariantCulture);
            return alias;
        }

        private static string UniqueColumn(string name, HashSet<string> used)
        {
            string alias = name;
            for (int i = 1; !used.Add(alias); i++)
                alias = name + i.ToString(CultureInfo.InvariantCulture);
            return alias;
        }

        private string BindTarget(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            var row = new Symbol();
            foreach (var property in Properties(set))
                row.Members.Add(new KeyValuePair<string, Symbol>(property.Name, new Symbol { Sql = Quote(property.Name) }));
            _scope[target.VariableName] = row;
            return Quote(TableName(set));
        }

        private string AddParameter(string name, TypeUsage type, object value)
        {
            _parameters.Add(Tuple.Create(name, type, value));
            return "\u0001" + (_parameters.Count - 1).ToString(CultureInfo.InvariantCulture) + "\u0002";
        }

        #region SELECT statements

        private string Render(SqlSelect select)
        {
            Materialize(select);
            return "SELECT " + (select.Distinct ? "DISTINCT " : "") + (select.Top != null ? "TOP " + select.Top + " " : "")
                + string.Join(", ", select.Columns) + " FROM " + select.From
                + (select.Where != null ? " WHERE " + select.Where : "")
                + (select.GroupBy != null ? " GROUP BY " + select.GroupBy : "")
                + (select.OrderBy != null ? " ORDER BY " + select.OrderBy : "");
        }

        /// <summary>Gives a SELECT with no column list the columns of its rows.</summary>
        private void Materialize(SqlSelect select)
        {
            if (select.Columns != null)
                return;
            select.Columns = new List<string>();
            select.Shape = ListColumns(select.Row, "X", select.Columns, new HashSet<string>());
        }

        private static Symbol ListColumns(Symbol symbol, string name, List<string> columns, HashSet<string> used)
        {
            if (symbol.Sql != null)
            {
                string alias = UniqueColumn(name, used);
                columns.Add(symbol.Sql + " AS " + Quote(alias));
                return new Symbol { Sql = alias };
            }
            var shape = new Symbol();
            foreach (var member in symbol.Members)
                shape.Members.Add(new KeyValuePair<string, Symbol>(member.Key, ListColumns(member.Value, member.Key, columns, used)));
            return shape;
        }

        private static Symbol Qualify(Symbol shape, string alias)
        {
            if (shape.Sql != null)
                return new Symbol { Sql = Quote(alias) + "." + Quote(shape.Sql) };
            var row = new Symbol();
            foreach (var member in shape.Members)
                row.Members.Add(new KeyValuePair<string, Symbol>(member.Key, Qualify(member.Value, alias)));
            return row;
        }

        /// <summary>The text that a FROM clause names the statement by, and its rows there.</summary>
        private Tuple<string, Symbol> AsSource(SqlSelect select, string hint, bool joinInput)
        {
            if (select.IsPlain)
                return Tuple.Create(select.IsJoin && joinInput ? "(" + select.From + ")" : select.From, select.Row);
            string alias = Unique(hint);
            string sql = Render(select);
            return Tuple.Create("(" + sql + ") AS " + Quote(alias), Qualify(select.Shape, alias));
        }

        private SqlSelect Wrap(SqlSelect select, string hint)
        {
            var source = AsSource(select, hint, false);
            return new SqlSelect { From = source.Item1, Row = source.Item2 };
        }

        private SqlSelect Input(DbExpressionBinding binding, Func<SqlSelect, bool> canMerge) => Input(binding.Expression, binding.VariableName, canMerge);

        private SqlSelect Input(DbExpression expression, string variable, Func<SqlSelect, bool> canMerge, string groupVariable = null)
        {
            var select = Relation(expression, variable);
            if (!canMerge(select))
                select = Wrap(select, variable);
            _scope[variable] = select.Row;
            if (groupVariable != null)
                _scope[groupVariable] = select.Row;
            return select;
        }

        private static bool CanAddClause(SqlSelect s) => s.Columns == null && s.Top == null && s.GroupBy == null && !s.Distinct;

        private SqlSelect Relation(DbExpression expression, string hint)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                {
                    string alias = Unique(hint);
                    var row = Qualify(new Symbol { Members = Properties(scan.Target).Select(p => new KeyValuePair<string, Symbol>(p.Name, new Symbol { Sql = p.Name })).ToList() }, alias);
                    return new SqlSelect { From = Quote(TableName(scan.Target)) + " AS " + Quote(alias), Row = row };
                }
                case DbFilterExpression filter:
                {
                    var select = Input(filter.Input, CanAddClause);
                    string predicate = Sql(filter.Predicate);
                    select.Where = select.Where == null ? predicate : "(" + select.Where + ") AND (" + predicate + ")";
                    return select;
                }
                case DbProjectExpression project:
                {
                    var select = Input(project.Input, s => s.Columns == null && !s.Distinct);
                    select.Columns = new List<string>();
                    select.Shape = Project(project.Projection, "X", select.Columns, new HashSet<string>());
                    return select;
                }
                case DbSortExpression sort:
                {
                    var select = Input(sort.Input, CanAddClause);
                    select.OrderBy = SortKeys(sort.SortOrder);
                    return select;
                }
                case DbLimitExpression limit:
                {
                    var select = Relation(limit.Argument, hint);
                    if (select.Top != null)
                        select = Wrap(select, hint);
                    var count = limit.Limit as DbConstantExpression;
                    if (count == null)
                        throw new NotSupportedException("Jet provider: TOP takes a literal number");
                    select.Top = Convert.ToString(count.Value, CultureInfo.InvariantCulture);
                    return select;
                }
                case DbDistinctExpression distinct:
                {
                    var select = Relation(distinct.Argument, hint);
                    if (select.Top != null || select.Distinct)
                        select = Wrap(select, hint);
                    Materialize(select);
                    select.Distinct = true;
                    return select;
                }
                case DbGroupByExpression groupBy:
                {
                    var select = Input(groupBy.Input.Expression, groupBy.Input.VariableName, CanAddClause, groupBy.Input.GroupVariableName);
                    var row = (RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType;
                    var keys = groupBy.Keys.Select(Sql).ToList();
                    var values = keys.Concat(groupBy.Aggregates.Select(Aggregate)).ToList();
                    select.Columns = values.Select((v, i) => v + " AS " + Quote(row.Properties[i].Name)).ToList();
                    select.Shape = new Symbol { Members = row.Properties.Select(p => new KeyValuePair<string, Symbol>(p.Name, new Symbol { Sql = p.Name })).ToList() };
                    select.GroupBy = keys.Count > 0 ? string.Join(", ", keys) : null;
                    select.OrderBy = null;
                    return select;
                }
                // Only inner joins are written in this stub: a left outer join falls to the
                // default case and throws NotSupportedException, whereas the real provider writes
                // it as a LEFT JOIN.
                case DbJoinExpression join when join.ExpressionKind == DbExpressionKind.InnerJoin:
                {
                    var left = JoinInput(join.Left);
                    var right = JoinInput(join.Right);
                    var row = new Symbol();
                    row.Members.Add(new KeyValuePair<string, Symbol>(join.Left.VariableName, left.Item2));
                    row.Members.Add(new KeyValuePair<string, Symbol>(join.Right.VariableName, right.Item2));
                    return new SqlSelect { From = left.Item1 + " INNER JOIN " + right.Item1 + " ON " + Sql(join.JoinCondition), Row = row, IsJoin = true };
                }
                case DbNewInstanceExpression newInstance when newInstance.Arguments.Count == 1:
                    // A single-row table, as Any gives.
                    return new SqlSelect { From = "(SELECT COUNT(*) AS [X] FROM " + Quote(_singleRowTable) + ") AS " + Quote(Unique(hint)), Row = Value(newInstance.Arguments[0]) };
                default:
                    throw new NotSupportedException("Jet provider: " + expression.ExpressionKind);
            }
        }

        private Tuple<string, Symbol> JoinInput(DbExpressionBinding binding)
        {
            var source = AsSource(Relation(binding.Expression, binding.VariableName), binding.VariableName, true);
            _scope[binding.VariableName] = source.Item2;
            return source;
        }

        /// <summary>Adds the columns of a projection to the list, and gives their shape.</summary>
        private Symbol Project(DbExpression expression, string name, List<string> columns, HashSet<string> used)
        {
            if (expression is DbNewInstanceExpression newInstance && newInstance.ResultType.EdmType is RowType row)
            {
                var shape = new Symbol();
                for (int i = 0; i < row.Properties.Count; i++)
                    shape.Members.Add(new KeyValuePair<string, Symbol>(row.Properties[i].Name, Project(newInstance.Arguments[i], row.Properties[i].Name, columns, used)));
                return shape;
            }
            var symbol = Lookup(expression);
            if (symbol != null && symbol.Sql == null)
                return ListColumns(symbol, name, columns, used);
            string alias = UniqueColumn(name, used);
            columns.Add(Sql(expression) + " AS " + Quote(alias));
            return new Symbol { Sql = alias };
        }

        private Symbol Value(DbExpression expression)
        {
            if (!(expression is DbNewInstanceExpression newInstance && newInstance.ResultType.EdmType is RowType row))
                return new Symbol { Sql = Sql(expression) };
            var value = new Symbol();
            for (int i = 0; i < row.Properties.Count; i++)
                value.Members.Add(new KeyValuePair<string, Symbol>(row.Properties[i].Name, Value(newInstance.Arguments[i])));
            return value;
        }

        private Symbol Lookup(DbExpression expression)
        {
            switch (expression)
            {
                case DbVariableReferenceExpression variable:
                    return _scope[variable.VariableName];
                case DbPropertyExpression property:
                    return Lookup(property.Instance)?.Member(property.Property.Name);
                default:
                    return null;
            }
        }

        private string SortKeys(IEnumerable<DbSortClause> keys)
        {
            return string.Join(", ", keys.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
        }

        private string Aggregate(DbAggregate aggregate)
        {
            // Count() is the only aggregate: it counts a constant, that is every row.
            var function = aggregate as DbFunctionAggregate;
            // This stub accepts only Count over a constant and throws for every other aggregate,
            // whereas the real provider also writes aggregates such as SUM, MIN and MAX.
            if (function == null || function.Distinct || function.Function.Name != "Count" || !(function.Arguments[0] is DbConstantExpression))
                throw new NotSupportedException("Jet provider: this aggregate");
            return "COUNT(*)";
        }

        #endregion

        #region Scalar expressions

        private string Sql(DbExpression expression) => expression.Accept(this);

        private string Binary(DbExpression left, string op, DbExpression right) => "(" + Sql(left) + " " + op + " " + Sql(right) + ")";

        public override string Visit(DbConstantExpression expression)
        {
            var kind = ((PrimitiveType)expression.ResultType.EdmType).PrimitiveTypeKind;
            if (kind == PrimitiveTypeKind.Boolean)
                return (bool)expression.Value ? "True" : "False";
            if (_constantsAsParameters || !(kind == PrimitiveTypeKind.Int16 || kind == PrimitiveTypeKind.Int32 || kind == PrimitiveTypeKind.Byte))
                return AddParameter("p" + _parameters.Count.ToString(CultureInfo.InvariantCulture), expression.ResultType, expression.Value);
            return Convert.ToString(Convert.ToInt64(expression.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public override string Visit(DbParameterReferenceExpression expression) => AddParameter(expression.ParameterName, expression.ResultType, null);

        public override string Visit(DbNullExpression expression) => "NULL";

        public override string Visit(DbVariableReferenceExpression expression) => Column(expression);

        public override string Visit(DbPropertyExpression expression) => Column(expression);

        private string Column(DbExpression expression)
        {
            var symbol = Lookup(expression);
            if (symbol?.Sql == null)
                throw new NotSupportedException("Jet provider: a row where a value is expected");
            return symbol.Sql;
        }

        public override string Visit(DbComparisonExpression expression)
        {
            switch (expression.ExpressionKind)
            {
                case DbExpressionKind.Equals: return Binary(expression.Left, "=", expression.Right);
                case DbExpressionKind.NotEquals: return Binary(expression.Left, "<>", expression.Right);
                case DbExpressionKind.LessThan: return Binary(expression.Left, "<", expression.Right);
                case DbExpressionKind.LessThanOrEquals: return Binary(expression.Left, "<=", expression.Right);
                case DbExpressionKind.GreaterThan: return Binary(expression.Left, ">", expression.Right);
                default: return Binary(expression.Left, ">=", expression.Right);
            }
        }

        public override string Visit(DbAndExpression expression) => Binary(expression.Left, "AND", expression.Right);

        public override string Visit(DbOrExpression expression) => Binary(expression.Left, "OR", expression.Right);

        public override string Visit(DbNotExpression expression)
        {
            // Any comes as the negation of IsEmpty.
            if (expression.Argument is DbIsEmptyExpression isEmpty)
                return "EXISTS (" + Render(Relation(isEmpty.Argument, "Exists")) + ")";
            return "(NOT " + Sql(expression.Argument) + ")";
        }

        public override string Visit(DbIsNullExpression expression) => "(" + Sql(expression.Argument) + " IS NULL)";

        public override string Visit(DbInExpression expression) => "(" + Sql(expression.Item) + " IN (" + string.Join(",", expression.List.Select(Sql)) + "))";

        public override string Visit(DbCaseExpression expression)
        {
            string sql = Sql(expression.Else);
            for (int i = expression.When.Count - 1; i >= 0; i--)
                sql = "IIF(" + Sql(expression.When[i]) + ", " + Sql(expression.Then[i]) + ", " + sql + ")";
            return sql;
        }

        public override string Visit(DbCastExpression expression)
        {
            // Jet compares numbers of any width, and the reader hands each value on as the type
            // that Entity Framework expects, so a cast between numbers needs no SQL.
            if (IsNumber(expression.ResultType) && IsNumber(expression.Argument.ResultType))
                return Sql(expression.Argument);
            throw new NotSupportedException("Jet provider: this cast");
        }

        private static bool IsNumber(TypeUsage type)
        {
            var kind = (type.EdmType as PrimitiveType)?.PrimitiveTypeKind;
            return kind == PrimitiveTypeKind.Int16 || kind == PrimitiveTypeKind.Int32;
        }

        public override string Visit(DbExpression expression)
        {
            throw new NotSupportedException("Jet provider: " + expression.ExpressionKind);
        }

        /// <summary>
        /// Each node kind from here down is rejected with NotSupportedException when it is reached
        /// as a scalar expression. Relational kinds are handled by Relation instead, but this stub
        /// writes no SQL for arithmetic, LIKE or canonical function calls, all of which the real
        /// provider's generator supports.
        /// </summary>
        public override string Visit(DbElementExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbIsEmptyExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbQuantifierExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbApplyExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbArithmeticExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbCrossJoinExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbDerefExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbDistinctExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbEntityRefExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbExceptExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbFilterExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbFunctionExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbLambdaExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbIntersectExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbIsOfExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbJoinExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbLikeExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbLimitExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbNewInstanceExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbOfTypeExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbProjectExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbRefExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbRefKeyExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbRelationshipNavigationExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbScanExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbSkipExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbSortExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbTreatExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbUnionAllExpression expression) => Visit((DbExpression)expression);
        public override string Visit(DbGroupByExpression expression) => Visit((DbExpression)expression);

        #endregion
    }
}
