using RalmeTor.Core;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// The decision tree component for <see cref="XdePosture"/> engine.
    /// </summary>
    public class XdePostureDecisionTree : XdeDecisionTree
    {
        public XdePosture posture;
        /// <summary>
        /// Called by Unity when the component is added or reset in the editor; it fills the tree
        /// with the default variables and categories.
        /// </summary>
        void Reset()
        {
            SetDefaultVariables();
            SetDefaultCategories();
        }

        void Update()
        {
            // Decides again every frame from the current posture.
            Decide();
        }

        /// <summary>
        /// Decides the current posture category.
        /// </summary>
        public override void Decide()
        {
            // With no posture, nothing is decided and the last result is kept.
            if (posture != null)
                Decide(posture.parameters.ToArray());
        }

        /// <summary>
        /// Adds the current posture parameters and a category to the dataset.
        /// </summary>
        /// <param name="catId">The category index.</param>
        public override void AddSample(int catId)
        {
            if (posture != null)
                AddSample(posture.parameters.ToArray(), catId);
        }

        /// <summary>
        /// Builds and sets the variables for this tree with <see cref="xde_types.ergo.posture_parameters"/> default values.
        /// </summary>
        public void SetDefaultVariables()
        {
            // Replaces any existing variables rather than appending to them.
            variables.Clear();
            // 46 is taken as the number of posture_parameters values; each variable is named after
            // its enum value, in enum order.
            for (int i = 0; i < XdePosture.ParameterCount; i++)
                variables.data.Add(new DecisionTree.DTVariable(((xde_types.ergo.posture_parameters)i).ToString(), true, 2, true));
        }

        /// <summary>
        /// Builds and set default categories for this tree.
        /// </summary>
        public void SetDefaultCategories()
        {
            categories.SetCategoriesFromResources("Posture Tree Categories");
        }
    }
}
