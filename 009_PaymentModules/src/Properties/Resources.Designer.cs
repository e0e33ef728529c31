namespace PaymentModules.Properties {
    /// <summary>
    ///   Класс ресурса со строгими типами для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PaymentModules.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгими типами.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строка, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;&lt;root&gt;&lt;font&gt;--------------------------------&lt;/font&gt;
        ///&lt;font&gt;INSERT CARD TOTALLY!&lt;/font&gt;
        ///&lt;font&gt;Do not remove it other then 
        ///   cassette encashmentInsert card in self tote!&lt;/font&gt;
        ///&lt;font&gt; 
        ///&lt;/font&gt;
        ///&lt;font&gt; &lt;/font&gt;
        ///&lt;font&gt;  Terminal Addr: %terminal_addr%&lt;/font&gt;
        ///&lt;font&gt; 
        ///&lt;/font&gt;
        ///&lt;font&gt;  %header%&lt;/font&gt;
        ///&lt;font&gt;Time info: %time_info%&lt;/font&gt;
        ///&lt;font&gt; 
        ///&lt;/font&gt;
        ///&lt;font&gt;Time info: %date_time%&lt;/font&gt;
        ///&lt;font&gt;Terminal ID: %terminal_id%&lt;/font&gt;
        ///&lt;font&gt;Cassette ID: %cassette_id%&lt;/font&gt;
        ///&lt;font&gt; 
        ///&lt;/font&gt;
        ///&lt;font&gt;Operato [остаток строки обрезан]&quot;;.
        /// </summary>
        internal static string EncashCheckTemplate {
            get {
                return ResourceManager.GetString("EncashCheckTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строка, похожую на &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot;?&gt;&lt;root&gt;&lt;font&gt;--------------------------------&lt;/font&gt;
        ///&lt;font&gt; &lt;/font&gt;
        ///&lt;barcode&gt;
        ///%terminal_id%
        ///&lt;/barcode&gt;ID: %terminal_id%
        ///&lt;barcode&gt;
        ///%cassette_id_base36%
        ///&lt;/barcode&gt;ID: %cassette_id_base36%
        ///&lt;font&gt;Time info: %date_time%&lt;/font&gt;
        ///&lt;font&gt; &lt;/font&gt;
        ///&lt;font&gt;  Terminal Addr: %terminal_addr%&lt;/font&gt;
        ///&lt;font&gt; &lt;/font&gt;
        ///&lt;font&gt;  %header%&lt;/font&gt;
        ///&lt;font&gt;%bills_info%&lt;/font&gt;
        ///&lt;font&gt;--------------------------------&lt;/font&gt;
        ///&lt;font&gt;           %total_info%&lt;/font&gt;
        ///&lt;font&gt;--------------------------------&lt;/font&gt;
        ///&lt;font&gt; &lt;/font&gt;
        ///&lt;font&gt;%footer%&lt;/font&gt;
        ///&lt;font&gt;--------------------------------&lt;/font&gt;&lt;/root&gt;&quot;;.
        /// </summary>
        internal static string NorviliaEncashCheckTemplate {
            get {
                return ResourceManager.GetString("NorviliaEncashCheckTemplate", resourceCulture);
            }
        }
    }
}
