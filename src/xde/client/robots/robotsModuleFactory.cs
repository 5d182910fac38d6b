namespace xde.client.robots
{
    /// <summary>
    /// Makes the components of the robots module.
    /// </summary>
    public class robotsModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "robots/Robot") return new Robot(client, id);
            return null;
        }
    }

    /// <summary>
    /// The cortex module of the robots plugin. The code creates none of its components, so it
    /// knows no type.
    /// </summary>
    public class cortexModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            return null;
        }
    }

    /// <summary>
    /// The robot_move module of the robots plugin. The code creates none of its components, so it
    /// knows no type.
    /// </summary>
    public class robot_moveModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            return null;
        }
    }
}
