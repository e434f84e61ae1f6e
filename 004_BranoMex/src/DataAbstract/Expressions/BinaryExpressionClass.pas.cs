/*
 * Represents a two-operand node in a where-expression tree: an operator joining a left and a right
 * subexpression. It renders itself to SQL text in parentheses and reads and writes itself as XML
 * and JSON. Each tree-wide operation (collecting parameters, field names and constants, and
 * applying field, table, alias and source-table changes) is passed to both children. A list of
 * binary expressions can be folded into one balanced tree joined by a single operator.
 */
namespace BranoMex.DataAbstract.Expressions {
    using System;
    using BranoMex.DataAbstract.Schema;
    using System.Xml;
    using BranoMex.SDK.Json;
    using System.Collections.Generic;
    
    
    public class BinaryExpression : WhereExpression {
        
        private WhereExpression fLeft;
        
        private WhereExpression fRight;
        
        private BinaryOperator fOperator;
        
        /// <summary>
        /// Builds a balanced tree over expressions[startIndex .. startIndex+length-1] by splitting
        /// at length/2 and recursing on each half; when length is odd the right half gets the extra
        /// element. Example with length 5: split 2 and 3, then 3 splits 1 and 2, giving (e0 op e1)
        /// op (e2 op (e3 op e4)). length must be at least 1. The list constructor guarantees this
        /// because both halves of two or more elements are non-empty.
        /// </summary>
        private static WhereExpression CreateExpression(BinaryExpression[] expressions, int startIndex, int length, BinaryOperator @operator) {
            if ((length == 1)) {
                return expressions[startIndex];
            }
            if ((length == 2)) {
                return new BinaryExpression(expressions[startIndex], expressions[(startIndex + 1)], @operator);
            }
            int leftLength = (length / 2);
            WhereExpression @left = BinaryExpression.CreateExpression(expressions, startIndex, leftLength, @operator);
            WhereExpression @right = BinaryExpression.CreateExpression(expressions, (startIndex + leftLength), (length - leftLength), @operator);
            return new BinaryExpression(@left, @right, @operator);
        }
        
        /// <summary>
        /// Leaves both children null and the operator at its default value, for ReadFromXml or
        /// ReadFromJson to fill in.
        /// </summary>
        public BinaryExpression() {
        }
        
        public BinaryExpression(WhereExpression left, WhereExpression right, BinaryOperator @operator) {
            this.fLeft = left;
            this.fRight = right;
            this.fOperator = @operator;
        }
        
        /// <summary>
        /// Folds a list into one node joined by the given operator. With one element, its left,
        /// right and operator are copied: the children are shared with that element and the
        /// operator argument is ignored. With two or more elements, the list is split at len/2 and
        /// each half is built by CreateExpression. For example, 4 elements give (e0 op e1) op (e2
        /// op e3), and this node is the outer op.
        /// </summary>
        public BinaryExpression(BinaryExpression[] expressions, BinaryOperator @operator) {
            int expressionsLen;
            // A null list is counted as length 0, so it takes the same ArgumentException path as
            // an empty array.
            if ((expressions != null)) {
                expressionsLen = expressions.Length;
            }
            else {
                expressionsLen = 0;
            }
            int len = expressionsLen;
            if ((len < 1)) {
                throw new System.ArgumentException("Expression list should contain at least 2 elements", "expressions");
            }
            if ((len == 1)) {
                this.fLeft = expressions[0].Left;
                this.fRight = expressions[0].Right;
                this.fOperator = expressions[0].Operator;
            }
            else {
                int mid = (len / 2);
                this.fLeft = BinaryExpression.CreateExpression(expressions, 0, mid, @operator);
                this.fRight = BinaryExpression.CreateExpression(expressions, mid, (len - mid), @operator);
                this.fOperator = @operator;
            }
        }
        
        public WhereExpression Left {
            get {
                return this.fLeft;
            }
            set {
                this.fLeft = value;
            }
        }
        
        public WhereExpression Right {
            get {
                return this.fRight;
            }
            set {
                this.fRight = value;
            }
        }
        
        public BinaryOperator Operator {
            get {
                return this.fOperator;
            }
            set {
                this.fOperator = value;
            }
        }
        
        public override WhereKind Kind {
            get {
                return WhereKind.Binary;
            }
        }
        
        /// <summary>
        /// Writes "(left op right)". A null child writes nothing on its side, and an operator
        /// missing from the switch writes nothing between the operands.
        /// </summary>
        public override void ToSQLString(System.Text.StringBuilder destination) {
            WhereExpression lvalue = this.fLeft;
            WhereExpression rValue = this.fRight;
            // The operands are swapped when the left one is a NullExpression, so the null is
            // always written last. Equal and NotEqual then see it on the right and emit "is" / "is
            // not" instead of "=" / "<>".
            if ((lvalue is NullExpression)) {
                lvalue = this.fRight;
                rValue = this.fLeft;
            }
            destination.Append("(");
            if ((lvalue != null)) {
                lvalue.ToSQLString(destination);
            }
            switch (this.fOperator) {
                case BinaryOperator.And:
                    destination.Append(" and ");
                    break;
                case BinaryOperator.Or:
                    destination.Append(" or ");
                    break;
                case BinaryOperator.Xor:
                    destination.Append(" xor ");
                    break;
                case BinaryOperator.Less:
                    destination.Append(" < ");
                    break;
                case BinaryOperator.LessOrEqual:
                    destination.Append(" <= ");
                    break;
                case BinaryOperator.Greater:
                    destination.Append(" > ");
                    break;
                case BinaryOperator.GreaterOrEqual:
                    destination.Append(" >= ");
                    break;
                case BinaryOperator.NotEqual:
                    destination.Append(((rValue is NullExpression) 
                                    ? " is not " : " <> "));
                    break;
                case BinaryOperator.Equal:
                    destination.Append(((rValue is NullExpression) 
                                    ? " is " : " = "));
                    break;
                case BinaryOperator.Like:
                    destination.Append(" like ");
                    break;
                case BinaryOperator.In:
                    destination.Append(" in ");
                    break;
                case BinaryOperator.Addition:
                    destination.Append(" + ");
                    break;
                case BinaryOperator.Subtraction:
                    destination.Append(" - ");
                    break;
                case BinaryOperator.Multiply:
                    destination.Append(" * ");
                    break;
                case BinaryOperator.Divide:
                    destination.Append(" / ");
                    break;
                case BinaryOperator.NotIn:
                    destination.Append(" not in ");
                    break;
                case BinaryOperator.NotLike:
                    destination.Append(" not like ");
                    break;
                case BinaryOperator.Modulo:
                    destination.Append(" % ");
                    break;
                case BinaryOperator.Concat:
                    destination.Append(" || ");
                    break;
            }
            if ((rValue != null)) {
                rValue.ToSQLString(destination);
            }
            destination.Append(')');
        }
        
        /// <summary>
        /// Expects the left operand as child element 0 and the right as child element 1. This is the
        /// same order WriteToXml appends them in.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlNode node) {
            // The operator attribute is parsed case-insensitively. Enum.Parse throws on an unknown
            // name, and a missing attribute keeps the current operator.
            XmlAttribute attr = node.Attributes[DYN_WHERE_OPERATOR];
            if ((attr != null)) {
                this.fOperator = ((BinaryOperator)(System.Enum.Parse(typeof(BinaryOperator), attr.Value, true)));
            }
            // Indexing [0] and [1] needs at least two child elements. Each child is handed to
            // ParseExpression, which picks the matching expression type.
            this.fLeft = WhereExpression.ParseExpression(node.SelectNodes("*")[0]);
            this.fRight = WhereExpression.ParseExpression(node.SelectNodes("*")[1]);
        }
        
        /// <summary>
        /// Appends one element carrying the operator name as an attribute, then lets each child
        /// append itself inside it, left first. A null child appends nothing, so the element then
        /// has fewer than two children.
        /// </summary>
        public override void WriteToXml(System.Xml.XmlNode node) {
            XmlElement elExpression = node.OwnerDocument.CreateElement(DYN_WHERE_BINARYOPERATION);
            node.AppendChild(elExpression);
            XmlAttribute attr = elExpression.OwnerDocument.CreateAttribute(DYN_WHERE_OPERATOR);
            attr.Value = this.fOperator.ToString();
            elExpression.Attributes.Append(attr);
            if ((this.fLeft != null)) {
                this.fLeft.WriteToXml(elExpression);
            }
            if ((this.fRight != null)) {
                this.fRight.WriteToXml(elExpression);
            }
        }
        
        /// <summary>
        /// Reads left, operator, then right. A missing or non-string operator item falls back to
        /// And.
        /// </summary>
        public override void ReadFromJson(JsonObject node) {
            this.fLeft = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_LEFT));
            JsonBaseObject opItem = node.FindTextItem(DYN_WHERE_OPERATOR);
            if (((opItem != null) 
                        && (opItem.Type == JsonObjectType.String))) {
                this.fOperator = ((BinaryOperator)(System.Enum.Parse(typeof(BinaryOperator), ((JsonString)(opItem)).Value, true)));
            }
            else {
                this.fOperator = BinaryOperator.And;
            }
            this.fRight = WhereExpression.ParseExpression(node.FindTextItem(DYN_WHERE_RIGHT));
        }
        
        /// <summary>
        /// Shared base data is written first, then the type tag, the left operand, the operator
        /// name and the right operand. WriteExpression writes each child under its key.
        /// </summary>
        public override void WriteToJson(JsonObject node) {
            base.WriteToJson(node);
            node.AddTextItem(DYN_WHERE_TYPE, new JsonString(DYN_WHERE_BINARYOPERATION));
            WhereExpression.WriteExpression(node, DYN_WHERE_LEFT, this.fLeft);
            node.AddTextItem(DYN_WHERE_OPERATOR, new JsonString(this.fOperator.ToString()));
            WhereExpression.WriteExpression(node, DYN_WHERE_RIGHT, this.fRight);
        }
        
        /// <summary>
        /// Both children must be non-null here, because they are dereferenced directly. Each child
        /// is visited left then right, so collected items come out in left-to-right order. The same
        /// holds for the traversals below.
        /// </summary>
        public override void ExtractAllParams(SchemaParameterCollection parameters) {
            this.fLeft.ExtractAllParams(parameters);
            this.fRight.ExtractAllParams(parameters);
        }
        
        public override void ExtractAllFieldNames(System.Collections.Generic.List<string> fieldNames) {
            this.fLeft.ExtractAllFieldNames(fieldNames);
            this.fRight.ExtractAllFieldNames(fieldNames);
        }
        
        public override void ExtractAllConstantExpression(System.Collections.Generic.List<BranoMex.DataAbstract.Expressions.ConstantExpression> expressions) {
            this.fLeft.ExtractAllConstantExpression(expressions);
            this.fRight.ExtractAllConstantExpression(expressions);
        }
        
        public override void ApplyFieldMapping(SchemaColumnMappingCollection columnMappings) {
            this.fLeft.ApplyFieldMapping(columnMappings);
            this.fRight.ApplyFieldMapping(columnMappings);
        }
        
        public override void ApplyTableMapping(string schemaTable, string databaseTable) {
            this.fLeft.ApplyTableMapping(schemaTable, databaseTable);
            this.fRight.ApplyTableMapping(schemaTable, databaseTable);
        }
        
        public override void ApplyTableNameOrAlias(string name) {
            this.fLeft.ApplyTableNameOrAlias(name);
            this.fRight.ApplyTableNameOrAlias(name);
        }
        
        public override WhereExpression ApplySourceTableNumber(int number) {
            this.fLeft = this.fLeft.ApplySourceTableNumber(number);
            this.fRight = this.fRight.ApplySourceTableNumber(number);
            return this;
        }
    }
}
