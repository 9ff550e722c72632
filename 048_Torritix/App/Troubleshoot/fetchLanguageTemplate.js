var supportAssistLanguage = "$SUPPOERASSISTLANGUAGE$";
