// log4net liest seine Konfiguration aus CyviVik.Beleg.dll.config (App.config)
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
