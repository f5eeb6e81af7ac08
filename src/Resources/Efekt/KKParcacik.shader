// Blank placeholder of the particle shader (the engine stand-in draws nothing).
