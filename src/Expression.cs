/*
 * Turns an infix formula string into a list of tokens in postfix order, using a shunting-yard
 * pass, and evaluates that list with a stack of values. SetExpression stores the text and calls
 * Parse, which clears _outputStack before filling it again, so the list matches the latest string.
 * Evaluate only reads the list, so it can run many times. Numbers, bracketed dice or variable
 * names, the operators + - * / ^, a unary minus and a fixed set of named functions each become a
 * token. Value tokens are read only when an operator or the final step uses them, so dice and
 * variables are worked out again on every Evaluate.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Expression
{
	
    /// <summary>
    /// This holds the text of the last parse. Assigning it directly does not parse it again; only
    /// SetExpression does.
    /// </summary>
    public string expression;
	
    /// <summary>
    /// Tokens in postfix order. Parse fills this list, and Evaluate and GetPostfix walk it from
    /// left to right.
    /// </summary>
    protected List<ExpressionToken> _outputStack;
	
    public Expression(string expression) {
        _outputStack = new List<ExpressionToken>();
        SetExpression(expression);
    }
	
    public void SetExpression(string new_expression) {
        expression = new_expression;
        Parse();
    }
	
    /// <summary>
    /// Numbers and other values go straight to _outputStack. Operators, functions and open
    /// parentheses wait on the local stack until a lower-or-equal operator, a comma, a closing
    /// parenthesis or the end of input pushes them out. For example, in "3 + 4 * 2" the + stays on
    /// the stack when * arrives, because 3 outranks 2. The result is 3 4 2 * +, which Evaluate
    /// works out as 4*2 = 8 and then 3+8 = 11.
    /// </summary>
    public void Parse()
    {
        _outputStack.Clear();
        List<OperatorToken> stack = new List<OperatorToken>();
        int i = 0;
        char c;
        OperatorToken right_operator = null;
        // True when the last token finished an operand (a number, a bracket or a closing
        // parenthesis), so a following '-' means subtraction. It is false at the start and after
        // an operator, a comma or '(', so a '-' there becomes a unary NegativeToken. For example,
        // "2*-3" gives 2 3 _ *, which is -6.
        bool left = false;
        for (i = 0; i < expression.Length; i++)
        {
            right_operator = null;
            c = expression[i];
            if(c != ' ')
            {
                // A comma ends one function argument. The loop moves that argument's operators to
                // the output, down to but not including the function's open parenthesis, so each
                // argument is complete before the next one starts.
                if(c == ',')
                {
                    while(stack.Count > 0)
                    {
                        OperatorToken op = stack[stack.Count - 1];
                        if(!(op is ParenthesisToken))
                        {
                            stack.RemoveAt(stack.Count - 1);
                            _outputStack.Add(op);
                        }
                        else
                        {
                            break;
                        }
                    }
                    left = false;
                }
                else if(char.IsDigit(c) || c == '.')
                {
                    // Takes the whole run of digits and dots that starts here. The inner loop
                    // stops at the end of the string or at the first other character, so "12.5+1"
                    // takes 4 characters.
                    int digit_length = 1;
                    for(; i + digit_length <= expression.Length; digit_length++)
                    {
                        if(i + digit_length == expression.Length)
                        {
                            break;
                        }
                        if(!char.IsDigit(expression[i + digit_length]) && expression[i + digit_length] != '.')
                        {
                            break;
                        }
                    }
                    string digit_string = expression.Substring(i, digit_length);
                    // The invariant culture makes '.' the decimal separator on every machine. A
                    // run that is not a valid float, such as "1.2.3" or a lone ".", makes
                    // float.Parse throw.
                    _outputStack.Add(new NumberToken(float.Parse(digit_string, CultureInfo.InvariantCulture)));
                    // Steps back one place, because the for loop's i++ then lands on the first
                    // character after the number.
                    i += digit_length - 1;
                    left = true;
                }
                else if(c == '[')
                {
                    // The text between the brackets is used as it is. If it starts with a digit it
                    // becomes a DiceToken, so "[6]" is a six-sided die; anything else is looked up
                    // as a variable name.
                    int find = expression.IndexOf(']', i);
                    string variable_string = expression.Substring(i + 1, find - i - 1);
                    if(char.IsDigit(variable_string[0]))
                    {
                        DiceToken token = new DiceToken(int.Parse(variable_string));
                        _outputStack.Add(token);
                    }
                    else
                    {
                        VariableToken token = new VariableToken(variable_string);
                        _outputStack.Add(token);
                    }
                    // Stops on the ']' so the loop's i++ moves past it.
                    i = find;
                    left = true;
                }
                else if(char.IsLetter(c))
                {
                    // A letter starts a function name that runs up to the next '('. Setting i just
                    // before that '(' makes the next pass push the parenthesis on top of the
                    // function token, and the matching ')' then releases the function.
                    int find = expression.IndexOf('(', i);
                    string function_name = expression.Substring(i, find - i);
                    i = find - 1;
                    // GetFunction compares names case-sensitively, so "max" does not match "Max".
                    FunctionToken function = GetFunction(function_name);
                    stack.Add(function);
                }
                else if((right_operator = GetOperator(c, left)) != null)
                {
                    // Pops every waiting operator that binds tighter, or equally tight when the
                    // new operator is left-associative. Parenthesis tokens have precedence 0, so
                    // they stop this loop and keep the operators inside brackets together. Because
                    // ^ is right-associative, "2^3^2" leaves the first ^ waiting and gives 2 3 2 ^
                    // ^, which is 2^9 = 512.
                    while(stack.Count > 0)
                    {
                        OperatorToken op = stack[stack.Count - 1];
                        if(right_operator.GetPrecedence() < op.GetPrecedence() || (right_operator.IsLeftAssociative() && right_operator.GetPrecedence() <= op.GetPrecedence()))
                        {
                            stack.RemoveAt(stack.Count - 1);
                            _outputStack.Add(op);
                        }
                        else
                        {
                            break;
                        }
                    }
                    stack.Add(right_operator);
                    left = false;
                }
                else if(c == '(')
                {
                    stack.Add(new ParenthesisToken());
                    left = false;
                }
                else if(c == ')')
                {
                    // Moves operators to the output back to the matching '('. The RemoveAt after
                    // the loop then drops that parenthesis token, so a ')' with an empty stack
                    // makes that call throw.
                    while(stack.Count > 0)
                    {
                        OperatorToken op = stack[stack.Count - 1];
                        if(op is ParenthesisToken)
                        {
                            break;
                        }
                        else
                        {
                            stack.RemoveAt(stack.Count - 1);
                            _outputStack.Add(op);
                        }
                    }
                    stack.RemoveAt(stack.Count - 1);
                    // If a function was waiting under the parenthesis, its call is now complete
                    // and it goes to the output after its arguments. For example, "Max(1,2)" gives
                    // 1 2 Max.
                    if(stack.Count > 0)
                    {
                        FunctionToken _function_token;
                        _function_token = stack[stack.Count - 1] as FunctionToken;
                        if(_function_token != null)
                        {
                            stack.RemoveAt(stack.Count - 1);
                            _outputStack.Add(_function_token);
                        }
                    }
                    // A closed group counts as an operand when the parser decides whether a
                    // following '-' is unary or binary.
                    left = true;
                }
            }
        }
        // Anything still waiting goes to the output, top of the stack first. A '(' left over from
        // unbalanced input goes out too and does nothing when Evaluate runs it.
        while(stack.Count > 0)
        {
            _outputStack.Add(stack[stack.Count - 1]);
            stack.RemoveAt(stack.Count - 1);
        }
    }

    /// <summary>
    /// Builds the postfix list as space-separated text. Function tokens do not override ToString,
    /// so they print as empty strings. For example, "Max(1,2)" shows as "1 2  ".
    /// </summary>
    public string GetPostfix(){
        string this_string = string.Empty;
        foreach(ExpressionToken token in _outputStack)
        {
            this_string = this_string + token.ToString() + " ";
        }
        return this_string;
    }

    /// <summary>
    /// Runs the postfix list as a stack machine. Value tokens are pushed by reference, and each
    /// operator pops its operands and pushes a new NumberToken holding its result. Operands are
    /// read through GetValue only at that moment, with entity, tags, mode, vars and buffs passed on
    /// unchanged.
    /// </summary>
    public float Evaluate(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode = ParamEvalMode.Normal, VariableDefinitions vars = null, List<BuffAttribute> temporary_buffs = null) {
        List<ValueToken> value_stack = new List<ValueToken>();
        for (int i = 0; i < _outputStack.Count; i++) {
            ExpressionToken token = _outputStack[i];
            if (token is ValueToken) {
                value_stack.Add(token as ValueToken);
            } else if (token is OperatorToken) {
                (token as OperatorToken).Execute(value_stack, entity, tags, mode, vars, temporary_buffs);
            }
        }
        // A well-formed expression leaves exactly one value. An empty string, or values with no
        // operator to join them such as "1 2", return 0.
        if (value_stack.Count == 1) {
            // The last value is read here, so a lone "[6]" rolls its die only at this point.
            return value_stack[0].GetValue(entity, tags, mode, vars, temporary_buffs);
        } else {
            return 0;
        }
    }
	
    /// <summary>
    /// Maps a case-sensitive name to a new function token. An unknown name logs an error and
    /// returns null.
    /// </summary>
    public FunctionToken GetFunction(string function_name) {
        if (function_name == "Lerp")
            return new LerpToken();
        else if (function_name == "Max")
            return new MaxToken();
        else if (function_name == "Min")
            return new MinToken();
        else if (function_name == "Ceil")
            return new CeilToken();
        else if (function_name == "Floor")
            return new FloorToken();
        else if (function_name == "Round")
            return new RoundToken();
        else if (function_name == "Random")
            return new RandomToken();
        else
        {
            Debug.LogError("No function called: " + function_name);
            return null;
        }
    }
	
    /// <summary>
    /// The minus flag is the parser's left state. True means an operand comes before the '-', which
    /// gives subtraction; false gives unary negation. Characters that are not operators return
    /// null, so Parse goes on to test for parentheses.
    /// </summary>
    public OperatorToken GetOperator(char character, bool minus) {
        if (character == '+') {
            return new AddToken();
        } else if (character == '-') {
            if(minus)
            {
                return new SubtractToken();
            } else {
                return new NegativeToken();
            }
        } else if (character == '*') {
            return new MultiplyToken();
        } else if (character == '/') {
            return new DivideToken();
        } else if (character == '^') {
            return new PowToken();
        }
		
        return null;
    }
	
    /// <summary>
    /// Base of every token. Its empty ToString is what GetPostfix prints for any token that does
    /// not override it.
    /// </summary>
    [System.Serializable]
    public class ExpressionToken {
		
        public ExpressionToken() {
        }

        public override string ToString() {
            return string.Empty;
        }
    }
	
    /// <summary>
    /// An operand: any token that gives a float when an operator or Evaluate asks for it.
    /// </summary>
    public class ValueToken : ExpressionToken
    {
        public ValueToken() {
        }

        public virtual float GetValue(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            return 0.0f;
        }
    }
    /// <summary>
    /// Marks an open parenthesis on the operator stack. It keeps precedence 0 and the empty Execute
    /// from OperatorToken.
    /// </summary>
    public class ParenthesisToken : OperatorToken
    {
        public ParenthesisToken() {
        }
    }
    /// <summary>
    /// A fixed value. It also holds the result of every operator.
    /// </summary>
    public class NumberToken : ValueToken
    {
        protected float _value;

        public NumberToken(float value) {
            _value = value;
        }

        public override float GetValue(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            return _value;
        }

        public override string ToString() {
            return _value + string.Empty;
        }
    }
    /// <summary>
    /// The name is turned into an attribute index once, when the expression is parsed, and is not
    /// kept. ToString maps the index back to a name.
    /// </summary>
    public class VariableToken : ValueToken
    {
        protected int _attributeIndex = -1;

        public VariableToken(string variable) {
            _attributeIndex = CharacterAttributeManager.GetInstance().GetAttributeIndex(variable);
        }

        /// <summary>
        /// A value for the same index in the caller's vars wins over the entity. Otherwise the
        /// lookup goes to BaseEntity.GetSymbolValue with the entity, tags, mode and buffs.
        /// </summary>
        public override float GetValue(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            if(vars != null && vars.HasVariable(_attributeIndex)) {
                return vars.GetValue(_attributeIndex);
            }
            return BaseEntity.GetSymbolValue(_attributeIndex, entity, tags, mode, temporary_buffs);
        }

        public override string ToString() {
            return CharacterAttributeManager.GetInstance().GetAttributeName(_attributeIndex) + string.Empty;
        }
    }
    public class DiceToken : ValueToken
    {
        protected int _sides;

        public DiceToken(int sides) {
            _sides = sides;
        }

        /// <summary>
        /// Min mode gives 1 and Max mode gives the side count, so callers can see the bounds. Any
        /// other mode uses the float overload of Random.Range, so [6] gives a float from 1 to 6,
        /// not a whole number, and rolls again on each read.
        /// </summary>
        public override float GetValue(IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            if(mode == ParamEvalMode.Min) {
                return 1;
            } else if(mode == ParamEvalMode.Max) {
                return _sides;
            } else {
                return UnityEngine.Random.Range(1f, _sides); 
            }
        }

        public override string ToString() {
            return "D" + _sides;
        }
    }
    /// <summary>
    /// Function tokens rank 10, above every binary operator.
    /// </summary>
    public class FunctionToken : OperatorToken
    {
        public FunctionToken() {
        }

        public override int GetPrecedence() {
            return 10;
        }
    }
    public class MinToken : FunctionToken
    {
        public MinToken() {
        }

        /// <summary>
        /// Pops two arguments, last one first, and pushes the smaller. MaxToken below does the same
        /// and pushes the larger.
        /// </summary>
        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken second = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(Mathf.Min(second.GetValue(entity, tags, mode, vars, temporary_buffs), first.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class MaxToken : FunctionToken
    {
        public MaxToken() {
        }

        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken second = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(Mathf.Max(second.GetValue(entity, tags, mode, vars, temporary_buffs), first.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class RandomToken : FunctionToken
    {
        public RandomToken() {
        }

        /// <summary>
        /// The upper bound is popped first, then the lower, so Random(a,b) calls Random.Range(a, b)
        /// with a as the first argument.
        /// </summary>
        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken second = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(UnityEngine.Random.Range(first.GetValue(entity, tags, mode, vars, temporary_buffs), second.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class LerpToken : FunctionToken
    {
        public LerpToken() {
        }

        /// <summary>
        /// The arguments pop in reverse order, so Lerp(a,b,t) becomes Mathf.Lerp(a,b,t), which
        /// clamps t to the range 0 to 1. For example, Lerp(0,10,0.5) gives 5.
        /// </summary>
        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken third = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken second = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(Mathf.Lerp(first.GetValue(entity, tags, mode, vars, temporary_buffs), second.GetValue(entity, tags, mode, vars, temporary_buffs), third.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class CeilToken : FunctionToken
    {
        public CeilToken() {
        }

        /// <summary>
        /// Functions with one argument pop one value and push the rounded result. FloorToken and
        /// RoundToken work the same way.
        /// </summary>
        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(Mathf.Ceil(first.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class FloorToken : FunctionToken
    {
        public FloorToken() {
        }

        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            stack.Add(new NumberToken(Mathf.Floor(first.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
    public class RoundToken : FunctionToken
    {
        public RoundToken() {
        }

        public override void Execute(List<Expression.ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken first = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);

            // Mathf.Round sends an exact half to the even neighbour, so Round(2.5) is 2 and
            // Round(3.5) is 4.
            stack.Add(new NumberToken(Mathf.Round(first.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }

    /// <summary>
    /// Base for every token that waits on the parser's operator stack. ParenthesisToken relies on
    /// its defaults: precedence 0, left-associative and an Execute that does nothing.
    /// </summary>
    public class OperatorToken : ExpressionToken
    {
        public OperatorToken() {
        }

        public virtual int GetPrecedence() {
            return 0;
        }
        public virtual bool IsLeftAssociative() {
            return true;
        }
        /// <summary>
        /// Receives the shared value stack. Each override must pop its own operands and push its
        /// result.
        /// </summary>
        public virtual void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
        }
    }
    public class AddToken : OperatorToken
    {
        public AddToken() {
        }

        public override int GetPrecedence() {
            return 2;
        }
        public override bool IsLeftAssociative() {
            return true;
        }
        public override string ToString() {
            return "+";
        }

        /// <summary>
        /// The right operand is on top, so it is popped first.
        /// </summary>
        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken right = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken left = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(left.GetValue(entity, tags, mode, vars, temporary_buffs) + right.GetValue(entity, tags, mode, vars, temporary_buffs)));
        }
    }
    public class SubtractToken : OperatorToken
    {
        public SubtractToken() {
        }

        public override int GetPrecedence() {
            return 2;
        }
        public override bool IsLeftAssociative() {
            return true;
        }
        public override string ToString() {
            return "-";
        }

        /// <summary>
        /// The popping order matters here. In "5-2" the 5 sits below the 2, so the result is 5 - 2
        /// = 3.
        /// </summary>
        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken right = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken left = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(left.GetValue(entity, tags, mode, vars, temporary_buffs) - right.GetValue(entity, tags, mode, vars, temporary_buffs)));
        }
    }
    public class NegativeToken : OperatorToken
    {
        public NegativeToken() {
        }

        /// <summary>
        /// Because 100 outranks every binary operator, the negation reaches the output before any
        /// operator that follows its operand. So "-2^2" becomes 2 _ 2 ^ and evaluates to (-2)^2 =
        /// 4.
        /// </summary>
        public override int GetPrecedence() {
            return 100; // Effectively always highest precedence
        }
        public override bool IsLeftAssociative() {
            return true;
        }
        /// <summary>
        /// Prints as '_' so the postfix text can tell negation apart from subtraction.
        /// </summary>
        public override string ToString() {
            return "_";
        }

        /// <summary>
        /// Takes only one operand.
        /// </summary>
        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken token = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(-token.GetValue(entity, tags, mode, vars, temporary_buffs)));
        }
    }
    public class MultiplyToken : OperatorToken
    {
        public MultiplyToken() {
        }

        public override int GetPrecedence() {
            return 3;
        }
        public override bool IsLeftAssociative() {
            return true;
        }
        public override string ToString() {
            return "*";
        }

        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken right = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken left = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(left.GetValue(entity, tags, mode, vars, temporary_buffs) * right.GetValue(entity, tags, mode, vars, temporary_buffs)));
        }
    }
    public class DivideToken : OperatorToken
    {
        public DivideToken() {
        }

        public override int GetPrecedence() {
            return 3;
        }
        public override bool IsLeftAssociative() {
            return true;
        }
        public override string ToString() {
            return "/";
        }

        /// <summary>
        /// This is plain float division, so a divisor of zero gives infinity or NaN instead of an
        /// exception.
        /// </summary>
        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken right = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken left = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(left.GetValue(entity, tags, mode, vars, temporary_buffs) / right.GetValue(entity, tags, mode, vars, temporary_buffs)));
        }
    }
    public class PowToken : OperatorToken
    {
        public PowToken() {
        }

        public override int GetPrecedence() {
            return 4;
        }
        /// <summary>
        /// Right-associative, so chains of ^ group from the right, as shown in the 2^3^2 example in
        /// Parse.
        /// </summary>
        public override bool IsLeftAssociative() {
            return false;
        }
        public override string ToString() {
            return "^";
        }

        public override void Execute(List<ValueToken> stack, IEvaluateable entity, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars, List<BuffAttribute> temporary_buffs) {
            ValueToken right = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            ValueToken left = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            
            stack.Add(new NumberToken(Mathf.Pow(left.GetValue(entity, tags, mode, vars, temporary_buffs), right.GetValue(entity, tags, mode, vars, temporary_buffs))));
        }
    }
}
