using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// XdeAsbLogicalOperator is a XdeAsbStep having dependencies and defining a behavior depending
    /// of their completion. In fact, the operator will use boolean logics to define which method will
    /// be used depending whether all dependencies (listed in XdeAsbStep) are completed or not.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Logical Operator")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_logical_operator.png")]
    public class XdeAsbLogicalOperator : XdeAsbStep
    {
        #region Public members declarations
        public LogicTest logicTest;
        #endregion

        #region private and protected members declaration
        bool previousState;
        #endregion

        protected override void Start()
        {
            base.Start();
            isActive = true;
            // Taking the state after base.Start means a dependency already satisfied at start does
            // not fire Complete on the first FixedUpdate.
            previousState = isCompleted;
        }

        protected override void FixedUpdate()
        {
            if (UpdateForbidden) { return; }
            // The result is ignored; the change is detected against previousState below.
            TestDependenciesForCompletion();    // Update the isCompleted attribute.
            if (previousState != isCompleted)
            {      // If the isCompleted variable has changed.
                if (isCompleted) { Complete(); }   // Trigger the needed methods.
                else { Undo(); }
                // Complete or Undo runs once per change of the combined result, not every physics
                // step.
                previousState = isCompleted;    // Restore the correct previousState value. 
            }
        }
        /// <summary>
        /// Method used to evaluate the value of isCompleted. Dependencies are
        /// treated by the logic selected in logicTest.
        /// </summary>
        /// <returns> true if isCompleted value changed from last evaluation, false otherwise.</returns>
        public bool TestDependenciesForCompletion()
        {
            switch (logicTest)
            {

                case LogicTest.AND:
                    isCompleted = true;      // isCompleted equals the boolean AND result of all of the 
                    foreach (XdeAsbStep s in dependencies)
                    {              // dependencies.
                        // With no dependencies AND stays true.
                        if (!s.IsCompleted) { isCompleted = false; break; }
                    }
                    break;

                case LogicTest.OR:
                    isCompleted = false;     // isCompleted equals the boolean OR result of all of the 
                    foreach (XdeAsbStep s in dependencies)
                    {              // dependencies.
                        if (s.IsCompleted) { isCompleted = true; break; }
                    }
                    break;

                case LogicTest.XOR:
                    // Exactly one completed dependency, not an odd count: with three completed XOR
                    // is false.
                    isCompleted = false;     // isCompleted is true if there is one completed dependency
                    int xorCompletedCount = 0;
                    foreach (XdeAsbStep s in dependencies)
                    {              // dependencies.
                        if (s.IsCompleted) { xorCompletedCount++; }
                    }
                    if (xorCompletedCount == 1) { isCompleted = true; }

                    break;

                case LogicTest.NOR:      // isCompleted is true if every dependencies are incompleted. 
                    isCompleted = true;
                    foreach (XdeAsbStep s in dependencies)
                    {
                        // No break here, unlike AND and OR; the result is the same, only the loop
                        // runs in full.
                        if (s.IsCompleted) { isCompleted = false; }
                    }
                    break;

                case LogicTest.XNOR:     // isCompleted is true if no dependency is completed
                    isCompleted = false;     // or if every dependency is completed.
                    int xnorCompletedCount = 0;
                    foreach (XdeAsbStep s in dependencies)
                    {              // dependencies.
                        if (s.IsCompleted) { xnorCompletedCount++; }
                    }
                    // With no dependencies both tests hold, so XNOR is true.
                    if (xnorCompletedCount == 0 || xnorCompletedCount == dependencies.Count) { isCompleted = true; }

                    break;

                case LogicTest.NAND:     // isCompleted is true if there is at least one incompleted 
                    isCompleted = false;     // dependency.
                    foreach (XdeAsbStep s in dependencies)
                    {              // dependencies.
                        if (!s.IsCompleted) { isCompleted = true; break; }
                    }
                    break;

                // Equal to NOR over all dependencies, so with several dependencies it is not a
                // single-input negation.
                case LogicTest.NOT:      // Same logic as NOR.
                    isCompleted = true;
                    foreach (XdeAsbStep s in dependencies)
                    {
                        if (s.IsCompleted) { isCompleted = false; }
                    }
                    break;
            }

            if (previousState != isCompleted) { return true; }
            return false;       // Method will return false if the value has not changed.
        }

        public override bool CheckDependenciesForActivation()
        {
            // A logical operator is never activated through dependencies; Start sets it active
            // directly.
            return false;
        }

        public enum LogicTest
        {
            AND,
            OR,
            XOR,
            NOR,
            XNOR,
            NAND,
            NOT
        }
    }
}
