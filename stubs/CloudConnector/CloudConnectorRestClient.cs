namespace CloudConnector { }
