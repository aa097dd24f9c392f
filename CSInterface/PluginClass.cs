namespace CSInterface
{
    /// <summary>
    /// 所有插件必须继承此抽象类
    /// </summary>
    public abstract class PluginClass
    {
        /// <summary>
        /// 插件入口
        /// </summary>
        public abstract void Run(string json);
    }
}
